/*
 * Holds the client-side state of the RLB mode, mainly gold. When the local client is synchronized,
 * it takes its own RLBMissionRepresentative, registers that representative's message handlers and
 * fires OnMyRepresentativeAssigned; removing the behavior unregisters them again. Gold sync
 * messages from the server are applied to the named player's representative, and GetGoldAmount
 * reads the local representative's gold.
 */
using NetworkMessages.FromServer;
using System;
using SwordMusketServer.Transmission;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.RLB
{
    public class MissionMultiplayerRLBClient : MissionMultiplayerGameModeBaseClient
    {
        public override bool IsGameModeUsingGold => true;

        public override bool IsGameModeTactical => false;

        public override bool IsGameModeUsingRoundCountdown => false;

        public override bool IsGameModeUsingAllowCultureChange => false;

        public override bool IsGameModeUsingAllowTroopChange => false;

        public override MultiplayerGameType GameType => MultiplayerGameType.TeamDeathmatch;

        public RLBMissionRepresentative MyRepresentative { get; private set; }

        /// <summary>
        /// Invoked once the local representative has been looked up, even if none was found and
        /// MyRepresentative is null.
        /// </summary>
        public Action OnMyRepresentativeAssigned;

        private void OnMyClientSynchronized()
        {
            MyRepresentative = GameNetwork.MyPeer.GetComponent<RLBMissionRepresentative>();
            MyRepresentative?.AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Add);
            OnMyRepresentativeAssigned?.Invoke();
        }

        public override void OnBehaviorInitialize()
        {
            base.OnBehaviorInitialize();
            // Hooked here so the representative is taken as soon as the local client is
            // synchronized; OnRemoveBehavior unhooks it.
            base.MissionNetworkComponent.OnMyClientSynchronized += OnMyClientSynchronized;
        }

        public override void OnRemoveBehavior()
        {
            base.OnRemoveBehavior();
            base.MissionNetworkComponent.OnMyClientSynchronized -= OnMyClientSynchronized;
            MyRepresentative?.AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Remove);
        }

        public override void AfterStart()
        {
            // The mission is put in battle mode from the start.
            TaleWorlds.MountAndBlade.Mission.Current.SetMissionMode(TaleWorlds.Core.MissionMode.Battle, atStart: true);
        }

        protected override void AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegistererContainer registerer)
        {
            // The gold sync handler is registered only on a client; on a server nothing is
            // registered for SyncGoldsForSkirmish.
            if (TaleWorlds.MountAndBlade.GameNetwork.IsClient)
            {
                registerer.Register<SyncGoldsForSkirmish>(HandleServerEventUpdateGold);
            }
        }

        private void HandleServerEventUpdateGold(SyncGoldsForSkirmish message)
        {
            TaleWorlds.MountAndBlade.MissionRepresentativeBase component = message.VirtualPlayer.GetComponent<TaleWorlds.MountAndBlade.MissionRepresentativeBase>();
            OnGoldAmountChangedForRepresentative(component, message.GoldAmount);
        }

        public override void OnGoldAmountChangedForRepresentative(TaleWorlds.MountAndBlade.MissionRepresentativeBase representative, int goldAmount)
        {
            // Gold updates are dropped for an unknown representative and once the game state is
            // Ending, so the final gold stays frozen.
            if (representative != null && base.MissionLobbyComponent.CurrentMultiplayerState != MissionLobbyComponent.MultiplayerGameState.Ending)
            {
                representative.UpdateGold(goldAmount);
            }
        }

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
        }

        public override int GetGoldAmount()
        {
            // Returns 0 until the local representative has been assigned.
            return MyRepresentative?.Gold ?? 0;
        }
    }
}

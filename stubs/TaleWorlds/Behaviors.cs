// Stand-in for the game engine: the mission behaviour bases with the calls the mission makes to
// them, and the behaviours that only matter on a real client or in the real game's screens, which
// do nothing here.
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MissionBehavior
    {
        public Mission Mission { get; internal set; }

        internal void EndMission() => OnEndMission();

        public virtual void OnBehaviorInitialize() { }
        public virtual void OnAfterMissionCreated() { }
        public virtual void OnCreated() { }
        public virtual void EarlyStart() { }
        public virtual void AfterStart() { }
        public virtual void OnRemoveBehavior() { }
        protected virtual void OnEndMission() { }
        public virtual void OnPreMissionTick(float dt) { }
        public virtual void OnMissionTick(float dt) { }
        public virtual void OnPreDisplayMissionTick(float dt) { }
        public virtual void OnAddTeam(Team team) { }
        public virtual void AfterAddTeam(Team team) { }
        public virtual void OnAgentCreated(Agent agent) { }
        public virtual void OnAgentBuild(Agent agent, Banner banner) { }
        public virtual void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData) { }
        public virtual void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow) { }
        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow) { }
        public virtual void OnAgentDeleted(Agent affectedAgent) { }
        public virtual void OnAgentMount(Agent agent) { }
        public virtual void OnAgentDismount(Agent agent) { }
        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex) { }
        public virtual void OnMissileHit(Agent attacker, Agent victim, bool isCanceled, AttackCollisionData collisionData) { }
        public virtual void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent) { }
        public virtual void OnPlayerConnectedToServer(NetworkCommunicator networkPeer) { }
        public virtual void OnPlayerDisconnectedFromServer(NetworkCommunicator networkPeer) { }
        public virtual void OnAgentAlarmedStateChanged(Agent agent, Agent.AIStateFlag flag) { }
        public virtual void OnAgentFleeing(Agent affectedAgent) { }
        public virtual void OnAgentPanicked(Agent affectedAgent) { }
        public virtual void OnAgentInteraction(Agent userAgent, Agent agent) { }
        public virtual void OnAssignPlayerAsSergeantOfFormation(Agent agent) { }
        public virtual void OnClearScene() { }
        public virtual void OnEntityRemoved(GameEntity entity) { }
        public virtual void OnFocusGained(Agent agent, IFocusable focusableObject, bool isInteractable) { }
        public virtual void OnFocusLost(Agent agent, IFocusable focusableObject) { }
        public virtual void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent, Agent attachedAgent, sbyte attachedBoneIndex) { }
        public virtual void OnMissionStateActivated() { }
        public virtual void OnMissionStateDeactivated() { }
        public virtual void OnMissionModeChange(MissionMode oldMissionMode, bool atStart) { }
        public virtual void OnMissionScreenPreLoad() { }
        public virtual void OnObjectUsed(Agent userAgent, UsableMissionObject usedObject) { }
        public virtual void OnObjectStoppedBeingUsed(Agent userAgent, UsableMissionObject usedObject) { }
        public virtual void OnRegisterBlow(Agent attacker, Agent victim, GameEntity realHitEntity, Blow b, ref AttackCollisionData collisionData, in MissionWeapon attackerWeapon) { }
        public virtual void OnScoreHit(Agent affectedAgent, Agent affectorAgent, WeaponComponentData attackerWeapon, bool isBlocked, bool isSiegeEngineHit,
            in Blow blow, in AttackCollisionData collisionData, float damagedHp, float hitDistance, float shotDifficulty) { }
        protected virtual void OnAgentControllerChanged(Agent agent, Agent.ControllerType oldController) { }
        protected virtual void OnObjectDisabled(DestructableComponent destructionComponent) { }
    }

    public abstract class MissionLogic : MissionBehavior
    {
    }

    /// <summary>
    /// A behaviour that takes part in the network: it registers its message handlers when the
    /// mission starts and hears of each client's join and leave.
    /// </summary>
    public abstract class MissionNetwork : MissionLogic
    {
        public override void OnBehaviorInitialize()
        {
            base.OnBehaviorInitialize();
            AddRemoveMessageHandlers(new GameNetwork.NetworkMessageHandlerRegistererContainer(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Add));
        }

        public override void OnRemoveBehavior()
        {
            AddRemoveMessageHandlers(new GameNetwork.NetworkMessageHandlerRegistererContainer(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Remove));
            base.OnRemoveBehavior();
        }

        internal void NewClientConnect(PlayerConnectionInfo info) => HandleNewClientConnect(info);
        internal void EarlyNewClientAfterLoadingFinished(NetworkCommunicator peer) => HandleEarlyNewClientAfterLoadingFinished(peer);
        internal void NewClientAfterLoadingFinished(NetworkCommunicator peer) => HandleNewClientAfterLoadingFinished(peer);
        internal void LateNewClientAfterLoadingFinished(NetworkCommunicator peer) => HandleLateNewClientAfterLoadingFinished(peer);
        internal void NewClientAfterSynchronized(NetworkCommunicator peer) => HandleNewClientAfterSynchronized(peer);
        internal void LateNewClientAfterSynchronized(NetworkCommunicator peer) => HandleLateNewClientAfterSynchronized(peer);
        internal void EarlyPlayerDisconnect(NetworkCommunicator peer) => HandleEarlyPlayerDisconnect(peer);
        internal void PlayerDisconnect(NetworkCommunicator peer) => HandlePlayerDisconnect(peer);

        protected virtual void AddRemoveMessageHandlers(GameNetwork.NetworkMessageHandlerRegistererContainer registerer) { }
        protected virtual void HandleNewClientConnect(PlayerConnectionInfo clientConnectionInfo) { }
        protected virtual void HandleEarlyNewClientAfterLoadingFinished(NetworkCommunicator networkPeer) { }
        protected virtual void HandleNewClientAfterLoadingFinished(NetworkCommunicator networkPeer) { }
        protected virtual void HandleLateNewClientAfterLoadingFinished(NetworkCommunicator networkPeer) { }
        protected virtual void HandleNewClientAfterSynchronized(NetworkCommunicator networkPeer) { }
        protected virtual void HandleLateNewClientAfterSynchronized(NetworkCommunicator networkPeer) { }
        protected virtual void HandleEarlyPlayerDisconnect(NetworkCommunicator networkPeer) { }
        protected virtual void HandlePlayerDisconnect(NetworkCommunicator networkPeer) { }
        protected virtual void OnUdpNetworkHandlerClose() { }
        protected virtual void OnUdpNetworkHandlerTick() { }
    }

    public class MissionNetworkComponent : MissionNetwork
    {
        /// <summary>
        /// Raised on a client once it is synchronized; a server has no such moment.
        /// </summary>
        public event System.Action OnMyClientSynchronized;
    }

    public class MultiplayerWarmupComponent : MissionNetwork
    {
        /// <summary>
        /// Always false in this stub, so no warmup is ever reported, while the game's component
        /// gives true as long as its warmup phase runs.
        /// </summary>
        public bool IsInWarmup => false;
    }

    public class MissionMatchHistoryComponent : MissionNetwork
    {
        /// <summary>
        /// Builds a new component on every call in this stub, where the game's method gives null
        /// when its conditions are not met.
        /// </summary>
        public static MissionMatchHistoryComponent CreateIfConditionsAreMet() => new MissionMatchHistoryComponent();
    }

    /// <summary>
    /// Like each class after it, this has an empty body here, so it only takes the base class's
    /// do-nothing callbacks, while the game's class runs its own part of the match.
    /// </summary>
    public class MultiplayerRoundComponent : MissionNetwork { }
    public class MultiplayerTimerComponent : MissionNetwork { }
    public class MissionLobbyEquipmentNetworkComponent : MissionNetwork { }
    public class MissionHardBorderPlacer : MissionLogic { }
    public class MissionBoundaryPlacer : MissionLogic { }
    public class MissionBoundaryCrossingHandler : MissionNetwork { }
    public class AgentVictoryLogic : MissionLogic { }
    public class AgentHumanAILogic : MissionLogic { }
    public class MissionAgentPanicHandler : MissionLogic { }
    public class MultiplayerPollComponent : MissionNetwork { }
    public class MultiplayerAdminComponent : MissionNetwork { }
    public class MultiplayerGameNotificationsComponent : MissionNetwork { }
    public class MultiplayerAchievementComponent : MissionLogic { }
    public class MissionRecentPlayersComponent : MissionNetwork { }
    public class EquipmentControllerLeaveLogic : MissionNetwork { }
    public class MultiplayerPreloadHelper : MissionNetwork { }
}

namespace TaleWorlds.MountAndBlade.Source.Missions
{
    public class MissionOptionsComponent : MissionBehavior { }
}

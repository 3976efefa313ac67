// Stand-in for the game engine: modules and game modes, the multiplayer peer and representative,
// the game mode bases, team selection, spawning, rounds, the scoreboard, classes, perks and options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NetworkMessages.FromServer;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade.Multiplayer;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.MountAndBlade.Multiplayer
{
    public abstract class MissionBasedMultiplayerGameMode
    {
        protected MissionBasedMultiplayerGameMode(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract void StartMultiplayerGame(string scene);
    }
}

namespace TaleWorlds.MountAndBlade
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewCreatorModule : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class MissionMethod : Attribute { }

    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }

        public virtual void OnMultiplayerGameStart(Game game, object starterObject) { }

        public virtual void OnGameEnd(Game game) { }
    }

    public class Module
    {
        private readonly Dictionary<string, MissionBasedMultiplayerGameMode> _multiplayerGameModes = new Dictionary<string, MissionBasedMultiplayerGameMode>();

        public static Module CurrentModule { get; } = new Module();

        public void AddMultiplayerGameMode(MissionBasedMultiplayerGameMode multiplayerGameMode) => _multiplayerGameModes[multiplayerGameMode.Name] = multiplayerGameMode;

        public IEnumerable<string> MultiplayerGameModeNames => _multiplayerGameModes.Keys;

        public void StartMultiplayerGame(string multiplayerGameType, string scene) => _multiplayerGameModes[multiplayerGameType].StartMultiplayerGame(scene);
    }

    public enum MultiplayerGameType
    {
        FlagDomination,
        TeamDeathmatch,
        Captain
    }

    public class MissionPeer : PeerComponent
    {
        private int _selectedTroopIndex;

        public string DisplayedName => Peer.UserName;

        public Team Team { get; internal set; }

        public BasicCultureObject Culture { get; internal set; }

        public int SelectedTroopIndex
        {
            get => _selectedTroopIndex;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _selectedTroopIndex = value;
        }

        public Agent ControlledAgent { get; internal set; }

        public Formation ControlledFormation { get; set; }

        public bool HasSpawnedAgentVisuals { get; set; }

        public bool EquipmentUpdatingExpired { get; set; }

        /// <summary>
        /// Runs out when the peer may spawn; it does not start again by itself.
        /// </summary>
        public Timer SpawnTimer { get; } = new Timer(0f, 0f, false);

        public int SpawnCountThisRound { get; set; }

        public int KillCount { get; internal set; }

        public int DeathCount { get; internal set; }

        public PerkChoices Perks { get; } = new PerkChoices();

        /// <summary>
        /// The perks chosen for each troop; perks are not chosen on this stand-in.
        /// </summary>
        public class PerkChoices
        {
            public List<int> this[int troopIndex] => new List<int>();
        }
    }

    public abstract class MissionRepresentativeBase : PeerComponent
    {
        public int Gold { get; private set; }

        public void UpdateGold(int gold) => Gold = gold;
    }

    public class MissionLobbyComponent : MissionNetwork
    {
        public enum MultiplayerGameState
        {
            Playing,
            Ending
        }

        public MultiplayerGameState CurrentMultiplayerState { get; internal set; }

        public static MissionLobbyComponent CreateBehavior() => new MissionLobbyComponent();
    }

    public abstract class MissionMultiplayerGameModeBase : MissionNetwork
    {
        public abstract bool IsGameModeHidingAllAgentVisuals { get; }

        public abstract bool IsGameModeUsingOpposingTeams { get; }

        public MissionMultiplayerGameModeBaseClient GameModeBaseClient => Mission.GetMissionBehavior<MissionMultiplayerGameModeBaseClient>();

        public MultiplayerWarmupComponent WarmupComponent => Mission.GetMissionBehavior<MultiplayerWarmupComponent>();

        public abstract MultiplayerGameType GetMissionType();

        public virtual bool CheckForMatchEnd() => false;

        public virtual bool CheckForRoundEnd() => false;

        public virtual Team GetWinnerTeam() => null;

        public virtual void OnPeerChangedTeam(NetworkCommunicator peer, Team oldTeam, Team newTeam) { }

        public int GetCurrentGoldForPeer(MissionPeer peer) => peer.GetComponent<MissionRepresentativeBase>()?.Gold ?? 0;

        /// <summary>
        /// The peer's representative keeps the gold, and every client is told.
        /// </summary>
        public void ChangeCurrentGoldForPeer(MissionPeer peer, int newAmount)
        {
            MissionRepresentativeBase representative = peer.GetComponent<MissionRepresentativeBase>();
            if (representative == null)
            {
                return;
            }
            representative.UpdateGold(newAmount);
            GameNetwork.BeginBroadcastModuleEvent();
            GameNetwork.WriteMessage(new SyncGoldsForSkirmish(peer.Peer, newAmount));
            GameNetwork.EndBroadcastModuleEvent(GameNetwork.EventBroadcastFlags.None);
        }

        // The server keeps every peer's spawn visuals; drawing them is a client's part.
        public bool ShouldSpawnVisualsForServer(NetworkCommunicator spawningNetworkPeer) => true;

        /// <summary>
        /// In this stub the body is empty, so no agent visuals are created or sent for the spawning
        /// peer. In the game, this call builds the peer's spawn visuals and tells the client to
        /// show them.
        /// </summary>
        public void HandleAgentVisualSpawning(NetworkCommunicator spawningNetworkPeer, AgentBuildData spawningAgentBuildData, int troopCountInFormation = 0) { }

        /// <summary>
        /// This stub always returns an empty dictionary and ignores the peer and troop, so no
        /// cosmetics are ever reported as chosen. The game reads the cosmetics the peer has
        /// equipped for that troop.
        /// </summary>
        public Dictionary<string, string> GetUsedCosmeticsFromPeer(MissionPeer missionPeer, BasicCharacterObject selectedTroopCharacter) => new Dictionary<string, string>();

        /// <summary>
        /// This stub leaves the equipment unchanged whatever the chosen cosmetics are. The game
        /// puts each chosen cosmetic item into its equipment slot.
        /// </summary>
        public void AddCosmeticItemsToEquipment(Equipment equipment, Dictionary<string, string> choosenCosmetics) { }
    }

    public abstract class MissionMultiplayerGameModeBaseClient : MissionNetwork
    {
        public MissionLobbyComponent MissionLobbyComponent => Mission.GetMissionBehavior<MissionLobbyComponent>();

        public MissionNetworkComponent MissionNetworkComponent => Mission.GetMissionBehavior<MissionNetworkComponent>();

        public abstract bool IsGameModeUsingGold { get; }

        public abstract bool IsGameModeTactical { get; }

        public abstract bool IsGameModeUsingRoundCountdown { get; }

        public abstract bool IsGameModeUsingAllowCultureChange { get; }

        public abstract bool IsGameModeUsingAllowTroopChange { get; }

        public abstract MultiplayerGameType GameType { get; }

        public abstract int GetGoldAmount();

        public virtual void OnGoldAmountChangedForRepresentative(MissionRepresentativeBase representative, int goldAmount) { }
    }

    public class MultiplayerTeamSelectComponent : MissionNetwork
    {
        /// <summary>
        /// The peer's agent, if any, dies; the peer joins the team and takes its side's culture.
        /// </summary>
        public void ChangeTeamServer(NetworkCommunicator networkPeer, Team team)
        {
            MissionPeer peer = networkPeer.GetComponent<MissionPeer>();
            Team oldTeam = peer.Team;
            peer.ControlledAgent?.Die(new Blow(-1));
            peer.Team = team;
            peer.Culture = MBObjectManager.Instance.GetObject<BasicCultureObject>(team.Side == BattleSideEnum.Attacker
                ? MultiplayerOptions.OptionType.CultureTeam1.GetStrValue()
                : MultiplayerOptions.OptionType.CultureTeam2.GetStrValue());
            peer.HasSpawnedAgentVisuals = false;
            Debug.Print(networkPeer.UserName + " joined team " + team.Side);
            Mission.GetMissionBehavior<MissionMultiplayerGameModeBase>()?.OnPeerChangedTeam(networkPeer, oldTeam, team);
        }
    }

    public class SpawnComponent : MissionLogic
    {
        public SpawnComponent(SpawnFrameBehaviorBase spawnFrameBehavior, SpawningBehaviorBase spawningBehavior)
        {
            SpawnFrameBehavior = spawnFrameBehavior;
            SpawningBehavior = spawningBehavior;
        }

        public SpawnFrameBehaviorBase SpawnFrameBehavior { get; }

        public SpawningBehaviorBase SpawningBehavior { get; }

        public override void OnBehaviorInitialize()
        {
            base.OnBehaviorInitialize();
            SpawnFrameBehavior.Initialize();
            SpawningBehavior.Initialize(this);
        }

        public override void OnMissionTick(float dt) => SpawningBehavior.OnTick(dt);

        public override void OnRemoveBehavior()
        {
            SpawningBehavior.Clear();
            base.OnRemoveBehavior();
        }

        public MatrixFrame GetSpawnFrame(Team team, bool hasMount, bool isInitialSpawn = false) => SpawnFrameBehavior.GetSpawnFrame(team, hasMount, isInitialSpawn);
    }

    /// <summary>
    /// Spawn points are the scene's entities tagged "spawnpoint", with "attacker" or "defender"
    /// for their side.
    /// </summary>
    public abstract class SpawnFrameBehaviorBase
    {
        protected List<GameEntity> SpawnPoints { get; private set; }

        public virtual void Initialize() => SpawnPoints = Mission.Current.Scene.FindEntitiesWithTag("spawnpoint").ToList();

        public abstract MatrixFrame GetSpawnFrame(Team team, bool hasMount, bool isInitialSpawn);

        protected List<GameEntity> SpawnPointsOfSide(BattleSideEnum side) =>
            SpawnPoints.Where(spawnPoint => spawnPoint.HasTag(side == BattleSideEnum.Attacker ? "attacker" : "defender")).ToList();

        protected static MatrixFrame GetRandomSpawnFrame(List<GameEntity> spawnPoints) =>
            spawnPoints.Count == 0 ? MatrixFrame.Identity : spawnPoints[Random.Shared.Next(spawnPoints.Count)].GetGlobalFrame();
    }

    public class FlagDominationSpawnFrameBehavior : SpawnFrameBehaviorBase
    {
        public override MatrixFrame GetSpawnFrame(Team team, bool hasMount, bool isInitialSpawn) => GetRandomSpawnFrame(SpawnPointsOfSide(team.Side));
    }

    public abstract class SpawningBehaviorBase
    {
        protected Timer _spawnCheckTimer;

        protected event Action<MissionPeer> OnAllAgentsFromPeerSpawnedFromVisuals;

        public bool IsSpawningEnabled { get; protected set; }

        protected Mission Mission { get; private set; }

        protected MissionMultiplayerGameModeBase GameMode { get; private set; }

        protected SpawnComponent SpawnComponent { get; private set; }

        public virtual void Initialize(SpawnComponent spawnComponent)
        {
            SpawnComponent = spawnComponent;
            Mission = spawnComponent.Mission;
            GameMode = Mission.GetMissionBehavior<MissionMultiplayerGameModeBase>();
            _spawnCheckTimer = new Timer(Mission.CurrentTime, 0.2f);
        }

        public virtual void Clear() { }

        public virtual void OnTick(float dt)
        {
            if (IsSpawningEnabled && _spawnCheckTimer.Check(Mission.CurrentTime))
            {
                SpawnAgents();
            }
        }

        protected abstract void SpawnAgents();

        public virtual bool AllowEarlyAgentVisualsDespawning(MissionPeer lobbyPeer) => false;

        public virtual int GetMaximumReSpawnPeriodForPeer(MissionPeer peer) => MultiplayerOptions.OptionType.RespawnPeriodTeam1.GetIntValue();

        protected virtual bool IsRoundInProgress() => Mission.CurrentState == Mission.State.Continuing;

        /// <summary>
        /// A peer may change its spawn equipment until its spawn timer runs out.
        /// </summary>
        protected bool CanUpdateSpawnEquipment(MissionPeer missionPeer) => !missionPeer.EquipmentUpdatingExpired && !missionPeer.SpawnTimer.Check(Mission.CurrentTime);

        /// <summary>
        /// This stub gives every peer the same fixed body properties and ignores both the peer and
        /// the culture limit. The game derives the body from the peer's own appearance, bounded by
        /// the culture.
        /// </summary>
        protected BodyProperties GetBodyProperties(MissionPeer missionPeer, BasicCultureObject cultureLimit) => new BodyProperties(30f);
    }

    public interface IRoundComponent
    {
        event Action OnPostRoundEnded;
    }

    /// <summary>
    /// Runs the rounds: a round starts, the game mode is asked every tick whether it is over, the
    /// winner's side scores, the mission is reset, and the next round starts until the last one
    /// ends the match.
    /// </summary>
    public class MultiplayerRoundController : MissionNetwork, IRoundComponent
    {
        public event Action OnPostRoundEnded;

        public int RoundCount { get; private set; }

        public bool IsRoundInProgress { get; private set; }

        public override void OnMissionTick(float dt)
        {
            MissionMultiplayerGameModeBase gameMode = Mission.GetMissionBehavior<MissionMultiplayerGameModeBase>();
            if (!IsRoundInProgress)
            {
                StartRound();
            }
            else if (gameMode.CheckForRoundEnd())
            {
                EndRound(gameMode.GetWinnerTeam());
            }
        }

        private void StartRound()
        {
            RoundCount++;
            IsRoundInProgress = true;
            foreach (MissionPeer peer in GameNetwork.NetworkPeers.Select(peer => peer.GetComponent<MissionPeer>()).Where(peer => peer != null))
            {
                peer.SpawnCountThisRound = 0;
            }
            Debug.Print("Round " + RoundCount + " started");
        }

        private void EndRound(Team winnerTeam)
        {
            IsRoundInProgress = false;
            MissionScoreboardComponent scoreboard = Mission.GetMissionBehavior<MissionScoreboardComponent>();
            if (winnerTeam != null)
            {
                scoreboard.ChangeTeamScore(winnerTeam, 1);
            }
            Debug.Print("Round " + RoundCount + " ended. Winner: " + (winnerTeam?.Side.ToString() ?? "none"));
            OnPostRoundEnded?.Invoke();
            if (RoundCount >= MultiplayerOptions.OptionType.RoundTotal.GetIntValue())
            {
                int attackerScore = scoreboard.GetSide(BattleSideEnum.Attacker).SideScore;
                int defenderScore = scoreboard.GetSide(BattleSideEnum.Defender).SideScore;
                Mission.EndMatch(attackerScore == defenderScore ? null : attackerScore > defenderScore ? Mission.AttackerTeam : Mission.DefenderTeam);
                return;
            }
            Mission.ResetMission();
        }
    }

    public interface IScoreboardData
    {
        MissionScoreboardComponent.ScoreboardHeader[] GetScoreboardHeaders();
    }

    public class BotData
    {
        public int KillCount { get; set; }

        public int DeathCount { get; set; }
    }

    public class BattleScoreboardData : IScoreboardData
    {
        public MissionScoreboardComponent.ScoreboardHeader[] GetScoreboardHeaders() => new[]
        {
            new MissionScoreboardComponent.ScoreboardHeader("name", missionPeer => missionPeer.DisplayedName, bot => "Bot"),
            new MissionScoreboardComponent.ScoreboardHeader("kill", missionPeer => missionPeer.KillCount.ToString(), bot => bot.KillCount.ToString()),
            new MissionScoreboardComponent.ScoreboardHeader("death", missionPeer => missionPeer.DeathCount.ToString(), bot => bot.DeathCount.ToString())
        };
    }

    public class MissionScoreboardComponent : MissionNetwork
    {
        public MissionScoreboardComponent(IScoreboardData scoreboardData)
        {
            Headers = scoreboardData.GetScoreboardHeaders();
        }

        public ScoreboardHeader[] Headers { get; }

        public MissionScoreboardSide[] Sides { get; } = { new MissionScoreboardSide(BattleSideEnum.Defender), new MissionScoreboardSide(BattleSideEnum.Attacker) };

        public MissionScoreboardSide GetSide(BattleSideEnum side) => Sides.FirstOrDefault(scoreboardSide => scoreboardSide.Side == side);

        public void ChangeTeamScore(Team team, int scoreChange)
        {
            MissionScoreboardSide side = GetSide(team.Side);
            if (side != null)
            {
                side.SideScore += scoreChange;
            }
        }

        public class ScoreboardHeader
        {
            private readonly Func<MissionPeer, string> _playerGetterFunc;

            /// <summary>
            /// This stub discards the bot getter, so bot rows have no way to read a value. The
            /// game's header keeps both getters and can read a value for a bot as well as for a
            /// peer.
            /// </summary>
            public ScoreboardHeader(string id, Func<MissionPeer, string> playerGetterFunc, Func<BotData, string> botGetterFunc)
            {
                Id = id;
                _playerGetterFunc = playerGetterFunc;
            }

            public string Id { get; }

            public string GetValueOf(MissionPeer missionPeer) => _playerGetterFunc(missionPeer);
        }

        public class MissionScoreboardSide
        {
            public MissionScoreboardSide(BattleSideEnum side)
            {
                Side = side;
            }

            public BattleSideEnum Side { get; }

            public int SideScore { get; set; }

            public IEnumerable<MissionPeer> Players => GameNetwork.NetworkPeers.Select(peer => peer.GetComponent<MissionPeer>()).Where(peer => peer?.Team?.Side == Side);
        }
    }

    public static class MultiplayerClassDivisions
    {
        public class MPHeroClass : MBObjectBase
        {
            public BasicCultureObject Culture { get; set; }

            public BasicCharacterObject HeroCharacter { get; set; }

            public int TroopCasualCost { get; set; }
        }

        /// <summary>
        /// The culture's classes in the order they were registered.
        /// </summary>
        public static IEnumerable<MPHeroClass> GetMPHeroClasses(BasicCultureObject culture) =>
            MBObjectManager.Instance.GetObjects<MPHeroClass>().Where(heroClass => heroClass.Culture == culture);

        public static MPHeroClass GetMPHeroClassForPeer(MissionPeer peer) => GetMPHeroClasses(peer.Culture).ElementAtOrDefault(peer.SelectedTroopIndex);
    }

    /// <summary>
    /// Perks are not chosen on this stand-in, so a peer has no perk handlers.
    /// </summary>
    public class MPPerkObject
    {
        public static MPOnSpawnPerkHandler GetOnSpawnPerkHandler(MissionPeer peer) => null;

        public static MPPerkHandler GetPerkHandler(MissionPeer peer) => null;

        public class MPOnSpawnPerkHandler
        {
            public IEnumerable<(EquipmentIndex, EquipmentElement)> GetAlternativeEquipments(bool isPlayer) => null;

            public float GetHitpoints(bool isPlayer) => 0f;
        }

        public class MPPerkHandler
        {
            public void OnEvent(MPPerkCondition.PerkEventFlags flags) { }
        }
    }

    public class MPPerkCondition
    {
        [Flags]
        public enum PerkEventFlags
        {
            None = 0,
            SpawnEnd = 1
        }
    }

    public class MultiplayerOptions
    {
        public enum OptionType
        {
            CultureTeam1,
            CultureTeam2,
            RespawnPeriodTeam1,
            RespawnPeriodTeam2,
            RoundTotal
        }

        public enum MultiplayerOptionsAccessMode
        {
            CurrentMapOptions,
            NextMapOptions
        }

        internal static readonly Dictionary<OptionType, string> Values = new Dictionary<OptionType, string>
        {
            [OptionType.CultureTeam1] = "vlandia",
            [OptionType.CultureTeam2] = "battania",
            [OptionType.RespawnPeriodTeam1] = "3",
            [OptionType.RespawnPeriodTeam2] = "3",
            [OptionType.RoundTotal] = "3"
        };
    }

    public static class MultiplayerOptionsExtensions
    {
        /// <summary>
        /// All three extensions in this stub ignore the access mode and share one fixed dictionary,
        /// so current-map and next-map options always read and write the same value. The game keeps
        /// the two option sets apart.
        /// </summary>
        public static string GetStrValue(this MultiplayerOptions.OptionType optionType,
            MultiplayerOptions.MultiplayerOptionsAccessMode mode = MultiplayerOptions.MultiplayerOptionsAccessMode.CurrentMapOptions) => MultiplayerOptions.Values[optionType];

        public static int GetIntValue(this MultiplayerOptions.OptionType optionType,
            MultiplayerOptions.MultiplayerOptionsAccessMode mode = MultiplayerOptions.MultiplayerOptionsAccessMode.CurrentMapOptions) => int.Parse(MultiplayerOptions.Values[optionType]);

        public static void SetValue(this MultiplayerOptions.OptionType optionType, string value,
            MultiplayerOptions.MultiplayerOptionsAccessMode mode = MultiplayerOptions.MultiplayerOptionsAccessMode.CurrentMapOptions) => MultiplayerOptions.Values[optionType] = value;
    }
}

// Stand-in for the game engine: the mission, its behaviours, teams, objects on the ground, the
// damage model and the hits, deaths, resets and match end that the mission runs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public delegate IEnumerable<MissionBehavior> InitializeMissionBehaviorsDelegate(Mission missionController);

    public class MissionInitializerRecord
    {
        public MissionInitializerRecord(string name)
        {
            SceneName = name;
        }

        public string SceneName { get; }
    }

    public static class MissionState
    {
        public static Mission OpenNew(string missionName, MissionInitializerRecord rec, InitializeMissionBehaviorsDelegate handler,
            bool addDefaultMissionBehaviors = true, bool needsMemoryCleanup = true)
        {
            Mission.Current?.EndMission();
            Mission mission = new Mission(rec);
            Mission.Current = mission;
            IEnumerable<MissionBehavior> behaviors = handler(mission);
            if (addDefaultMissionBehaviors)
            {
                behaviors = AddDefaultMissionBehaviorsTo(mission, behaviors);
            }
            mission.Start(behaviors);
            Debug.Print("Mission " + missionName + " started on " + rec.SceneName);
            return mission;
        }

        /// <summary>
        /// Every multiplayer mission gets the network component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<MissionBehavior> AddDefaultMissionBehaviorsTo(Mission mission, IEnumerable<MissionBehavior> behaviors)
        {
            return behaviors.Append(new MissionNetworkComponent());
        }
    }

    public class Mission
    {
        public enum State
        {
            NewlyCreated,
            Continuing,
            Over
        }

        public enum MissileCollisionReaction
        {
            Invalid = -1,
            Stick
        }

        private double _time;
        private int _nextAgentIndex;
        private int _nextObjectId = 1;

        internal Mission(MissionInitializerRecord rec)
        {
            Scene = Scene.Scenes.GetValueOrDefault(rec.SceneName) ?? new Scene();
            SpectatorTeam = Teams.Add(BattleSideEnum.None);
        }

        public static Mission Current { get; internal set; }

        public float CurrentTime => (float)Math.Round(_time, 3);

        public State CurrentState { get; private set; } = State.NewlyCreated;

        public Scene Scene { get; }

        public List<MissionBehavior> MissionBehaviors { get; } = new List<MissionBehavior>();

        public TeamCollection Teams { get; } = new TeamCollection();

        public Team AttackerTeam => Teams.Attacker;

        public Team DefenderTeam => Teams.Defender;

        public Team SpectatorTeam { get; }

        /// <summary>
        /// Every agent of the mission, the dead ones too, until the mission is reset.
        /// </summary>
        public List<Agent> AllAgents { get; } = new List<Agent>();

        public List<MissionObject> MissionObjects { get; } = new List<MissionObject>();

        public event Action<Agent, SpawnedItemEntity> OnItemDrop;

        public event Action<Agent, SpawnedItemEntity> OnItemPickUp;

        public event PropertyChangedEventHandler OnMissionReset;

        public T GetMissionBehavior<T>() where T : class => MissionBehaviors.OfType<T>().FirstOrDefault();

        public void AddMissionBehavior(MissionBehavior behavior)
        {
            behavior.Mission = this;
            MissionBehaviors.Add(behavior);
        }

        // The mission mode sets a client's camera and controls; a server has none.
        public void SetMissionMode(MissionMode newMode, bool atStart)
        {
        }

        internal void Start(IEnumerable<MissionBehavior> behaviors)
        {
            foreach (MissionBehavior behavior in behaviors.Where(behavior => behavior != null))
            {
                AddMissionBehavior(behavior);
            }
            ForEachBehavior(behavior => behavior.OnBehaviorInitialize());
            ForEachBehavior(behavior => behavior.EarlyStart());
            ForEachBehavior(behavior => behavior.AfterStart());
            CurrentState = State.Continuing;
        }

        internal void ForEachBehavior(Action<MissionBehavior> call) => MissionBehaviors.ToList().ForEach(call);

        /// <summary>
        /// Time passes, the behaviours tick, and the game mode is asked whether the match is over.
        /// </summary>
        public void Tick(float dt)
        {
            if (CurrentState != State.Continuing)
            {
                return;
            }
            _time += dt;
            foreach (SpawnedItemEntity item in MissionObjects.OfType<SpawnedItemEntity>().Where(item => item.IsDeletionRequested).ToList())
            {
                MissionObjects.Remove(item);
                Debug.Print("Ground item " + item.Id + " (" + item.WeaponCopy.Item.Name + ") removed");
            }
            ForEachBehavior(behavior => behavior.OnPreMissionTick(dt));
            ForEachBehavior(behavior => behavior.OnMissionTick(dt));
            MissionMultiplayerGameModeBase gameMode = GetMissionBehavior<MissionMultiplayerGameModeBase>();
            if (CurrentState == State.Continuing && gameMode != null && gameMode.CheckForMatchEnd())
            {
                EndMatch(gameMode.GetWinnerTeam());
            }
        }

        public void EndMatch(Team winnerTeam)
        {
            CurrentState = State.Over;
            MissionLobbyComponent lobby = GetMissionBehavior<MissionLobbyComponent>();
            if (lobby != null)
            {
                lobby.CurrentMultiplayerState = MissionLobbyComponent.MultiplayerGameState.Ending;
            }
            Debug.Print("Match ended. Winner: " + (winnerTeam?.Side.ToString() ?? "none"));
        }

        internal void EndMission()
        {
            CurrentState = State.Over;
            ForEachBehavior(behavior => behavior.EndMission());
            ForEachBehavior(behavior => behavior.OnRemoveBehavior());
        }

        /// <summary>
        /// Clears the field for a new round: every agent and ground item goes.
        /// </summary>
        public void ResetMission()
        {
            foreach (Agent agent in AllAgents.Where(agent => agent.IsActive()).ToList())
            {
                RemoveAgent(agent, null, AgentState.Deleted);
                ForEachBehavior(behavior => behavior.OnAgentDeleted(agent));
            }
            AllAgents.Clear();
            MissionObjects.Clear();
            OnMissionReset?.Invoke(this, new PropertyChangedEventArgs("IsMissionReset"));
        }

        public Agent SpawnAgent(AgentBuildData agentBuildData)
        {
            Equipment equipment = agentBuildData.AgentOverridenSpawnEquipment ?? agentBuildData.AgentCharacter.Equipment;
            MissionPeer peer = agentBuildData.AgentMissionPeer;
            Agent agent = AddAgent(peer?.DisplayedName ?? agentBuildData.AgentCharacter.StringId, false, agentBuildData.AgentInitialPosition ?? new Vec3());
            agent.Team = agentBuildData.AgentTeam;
            agent.MissionPeer = peer;
            for (int i = 0; i <= (int)EquipmentIndex.ExtraWeaponSlot; i++)
            {
                agent.Equipment[i] = new MissionWeapon(equipment[i].Item, null, null);
            }
            agent.Team?.ActiveAgents.Add(agent);
            if (peer != null)
            {
                peer.ControlledAgent = agent;
            }
            if (equipment[EquipmentIndex.Horse].Item != null)
            {
                agent.SetMount(AddAgent(equipment[EquipmentIndex.Horse].Item.Name.ToString(), true, agent.Position));
            }
            ForEachBehavior(behavior => behavior.OnAgentCreated(agent));
            ForEachBehavior(behavior => behavior.OnAgentBuild(agent, agentBuildData.AgentBanner));
            Debug.Print(agent.Name + " spawned as " + agentBuildData.AgentCharacter.StringId + " for " + agent.Team?.Side + " at " + agent.Position);
            return agent;
        }

        internal Agent AddAgent(string name, bool isMount, Vec3 position)
        {
            Agent agent = new Agent(this, _nextAgentIndex++, name, isMount, position);
            AllAgents.Add(agent);
            if (isMount)
            {
                ForEachBehavior(behavior => behavior.OnAgentCreated(agent));
            }
            return agent;
        }

        /// <summary>
        /// An agent is killed (the killer earns a kill, the dead a death) or removed.
        /// </summary>
        internal void RemoveAgent(Agent agent, Agent affectorAgent, AgentState agentState)
        {
            agent.State = agentState;
            agent.Team?.ActiveAgents.Remove(agent);
            if (agent.MissionPeer != null)
            {
                agent.MissionPeer.ControlledAgent = null;
            }
            if (agentState == AgentState.Killed)
            {
                if (agent.MissionPeer != null)
                {
                    agent.MissionPeer.DeathCount++;
                }
                if (affectorAgent?.MissionPeer != null && affectorAgent.Team != agent.Team)
                {
                    affectorAgent.MissionPeer.KillCount++;
                }
                Debug.Print(agent.Name + " was killed by " + (affectorAgent?.Name ?? "nobody"));
            }
            // Both calls get an empty KillingBlow in this stub, not the blow that caused the
            // removal, which the game passes.
            ForEachBehavior(behavior => behavior.OnEarlyAgentRemoved(agent, affectorAgent, agentState, new KillingBlow()));
            ForEachBehavior(behavior => behavior.OnAgentRemoved(agent, affectorAgent, agentState, new KillingBlow()));
        }

        internal SpawnedItemEntity AddItemToGround(MissionWeapon weapon, Vec3 position)
        {
            SpawnedItemEntity item = new SpawnedItemEntity(weapon, position) { Id = _nextObjectId++ };
            MissionObjects.Add(item);
            return item;
        }

        internal void ItemDropped(Agent agent, SpawnedItemEntity item) => OnItemDrop?.Invoke(agent, item);

        internal void ItemPickedUp(Agent agent, SpawnedItemEntity item) => OnItemPickUp?.Invoke(agent, item);

        /// <summary>
        /// The attacker strikes the victim with the weapon it wields, or fires it: the damage model
        /// turns the base damage into the damage taken, then the behaviours hear of the hit, and a
        /// victim left without health dies. A hit with no attacker is the scene's, such as a fall.
        /// </summary>
        public void HitAgent(Agent attacker, Agent victim, float baseDamage, bool isAlternativeAttack, bool isMissile)
        {
            EquipmentIndex weaponIndex = attacker?.GetWieldedItemIndex(Agent.HandIndex.MainHand) ?? EquipmentIndex.None;
            MissionWeapon weapon = weaponIndex == EquipmentIndex.None ? MissionWeapon.Invalid : attacker.Equipment[weaponIndex];
            if (isMissile)
            {
                // The shot is reported with a fixed forward velocity and identity orientation in
                // this stub, not from the weapon's aim as in the game.
                ForEachBehavior(behavior => behavior.OnAgentShootMissile(attacker, weaponIndex, attacker.Position, new Vec3(0f, 1f), Mat3.Identity, false, -1));
            }
            AttackCollisionData collisionData = new AttackCollisionData { IsAlternativeAttack = isAlternativeAttack };
            collisionData.InflictedDamage = (int)MissionGameModels.Current.AgentApplyDamageModel.CalculateDamage(new AttackInformation(), collisionData, weapon, baseDamage);
            Blow blow = new Blow(attacker?.Index ?? -1) { InflictedDamage = collisionData.InflictedDamage };
            victim.Health -= blow.InflictedDamage;
            ForEachBehavior(behavior => behavior.OnAgentHit(victim, attacker, weapon, blow, collisionData));
            if (isMissile)
            {
                ForEachBehavior(behavior => behavior.OnMissileHit(attacker, victim, false, collisionData));
            }
            Debug.Print((attacker?.Name ?? "the scene") + " hit " + victim.Name + " for " + blow.InflictedDamage + ", health " + victim.Health);
            if (victim.IsActive() && victim.Health <= 0f)
            {
                victim.Die(blow);
            }
        }
    }

    public class Team
    {
        internal Team(int teamIndex, BattleSideEnum side)
        {
            TeamIndex = teamIndex;
            Side = side;
        }

        public int TeamIndex { get; }

        public BattleSideEnum Side { get; }

        public List<Agent> ActiveAgents { get; } = new List<Agent>();
    }

    public class TeamCollection : List<Team>
    {
        public Team Attacker => this.FirstOrDefault(team => team.Side == BattleSideEnum.Attacker);

        public Team Defender => this.FirstOrDefault(team => team.Side == BattleSideEnum.Defender);

        /// <summary>
        /// Only the side is used in this stub: the colours, banner and general, sergeant and
        /// relation flags are ignored, where the game's team takes them. Each index is the count
        /// before the add, so the spectator team made in the mission's constructor is 0.
        /// </summary>
        public Team Add(BattleSideEnum side, uint color = uint.MaxValue, uint color2 = uint.MaxValue, Banner banner = null,
            bool isPlayerGeneral = true, bool isPlayerSergeant = false, bool isSettingRelations = true)
        {
            Team team = new Team(Count, side);
            Add(team);
            return team;
        }
    }

    public class MissionObject
    {
        public int Id { get; internal set; }
    }

    public class SynchedMissionObject : MissionObject
    {
    }

    public class UsableMissionObject : SynchedMissionObject
    {
    }

    public class DestructableComponent : SynchedMissionObject
    {
    }

    public interface IFocusable
    {
    }

    /// <summary>
    /// An item lying on the ground.
    /// </summary>
    public class SpawnedItemEntity : SynchedMissionObject
    {
        internal SpawnedItemEntity(MissionWeapon weaponCopy, Vec3 position)
        {
            WeaponCopy = weaponCopy;
            Position = position;
        }

        public MissionWeapon WeaponCopy { get; }

        public Vec3 Position { get; }

        /// <summary>
        /// Setting this starts no countdown in this stub. An item leaves the ground only once
        /// RequestDeletionOnNextTick is called, and then at the mission's next tick, where the game
        /// removes an item with a lifetime when that lifetime runs out.
        /// </summary>
        public bool HasLifeTime { get; set; }

        public bool IsDeletionRequested { get; private set; }

        public void RequestDeletionOnNextTick() => IsDeletionRequested = true;
    }

    public class Formation
    {
        public Banner Banner { get; set; }
    }

    public static class AgentProximityMap
    {
        public struct ProximityMapSearchStruct
        {
            internal List<Agent> FoundAgents;
            internal int NextIndex;

            public Agent LastFoundAgent { get; internal set; }
        }

        /// <summary>
        /// The padding flag is ignored in this stub, where the game widens the radius by the
        /// biggest agent collision padding. Agents match by 2D distance, and the list is fixed when
        /// the search begins, so later movement or deaths do not change what FindNext returns.
        /// </summary>
        public static ProximityMapSearchStruct BeginSearch(Mission mission, Vec2 searchPos, float searchRadius, bool extendRangeByBiggestAgentCollisionPadding = false)
        {
            ProximityMapSearchStruct search = new ProximityMapSearchStruct
            {
                FoundAgents = mission.AllAgents.Where(agent => agent.IsActive() && agent.Position.AsVec2.DistanceSquared(searchPos) <= searchRadius * searchRadius).ToList()
            };
            FindNext(mission, ref search);
            return search;
        }

        public static void FindNext(Mission mission, ref ProximityMapSearchStruct searchStruct)
        {
            searchStruct.LastFoundAgent = searchStruct.NextIndex < searchStruct.FoundAgents.Count ? searchStruct.FoundAgents[searchStruct.NextIndex++] : null;
        }
    }

    public class MissionGameModels
    {
        public MissionGameModels(IEnumerable<GameModel> inputComponents)
        {
            AgentApplyDamageModel = inputComponents.OfType<AgentApplyDamageModel>().LastOrDefault() ?? new MultiplayerAgentApplyDamageModel();
        }

        public static MissionGameModels Current { get; set; }

        public AgentApplyDamageModel AgentApplyDamageModel { get; }
    }

    public abstract class AgentApplyDamageModel : GameModel
    {
        public abstract float CalculateDamage(in AttackInformation attackInformation, in AttackCollisionData collisionData, in MissionWeapon weapon, float baseDamage);
    }

    public class MultiplayerAgentApplyDamageModel : AgentApplyDamageModel
    {
        /// <summary>
        /// Returns the base damage unchanged in this stub, where the game's multiplayer model can
        /// change it.
        /// </summary>
        public override float CalculateDamage(in AttackInformation attackInformation, in AttackCollisionData collisionData, in MissionWeapon weapon, float baseDamage) => baseDamage;
    }

    public struct AttackInformation
    {
    }

    public struct AttackCollisionData
    {
        public bool IsAlternativeAttack;
        public int InflictedDamage;
    }

    public struct Blow
    {
        public int OwnerId;
        public int InflictedDamage;

        public Blow(int ownerId) : this()
        {
            OwnerId = ownerId;
        }
    }

    public struct KillingBlow
    {
    }

    public struct MissionWeapon
    {
        public static readonly MissionWeapon Invalid = default;

        public MissionWeapon(ItemObject item, ItemModifier itemModifier, Banner banner)
        {
            // The modifier and banner are ignored in this stub, so a weapon here is its item
            // alone.
            Item = item;
        }

        public ItemObject Item { get; }

        public bool IsEmpty => Item == null;

        public WeaponComponentData CurrentUsageItem => Item?.PrimaryWeapon;
    }
}

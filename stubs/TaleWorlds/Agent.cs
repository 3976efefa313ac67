// Stand-in for the game engine: agents (people and mounts), their components and equipment, and the
// data they are built from.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public class AgentComponent
    {
        protected readonly Agent Agent;

        public AgentComponent(Agent agent)
        {
            Agent = agent;
        }
    }

    public class MPPerksAgentComponent : AgentComponent
    {
        public MPPerksAgentComponent(Agent agent) : base(agent)
        {
        }
    }

    /// <summary>
    /// The weapon slots 0 to 4 of an agent.
    /// </summary>
    public class MissionEquipment
    {
        private readonly MissionWeapon[] _weapons = new MissionWeapon[(int)EquipmentIndex.ExtraWeaponSlot + 1];

        public MissionWeapon this[int index]
        {
            get => _weapons[index];
            set => _weapons[index] = value;
        }

        public MissionWeapon this[EquipmentIndex index]
        {
            get => _weapons[(int)index];
            set => _weapons[(int)index] = value;
        }
    }

    public class Agent
    {
        public enum KillInfo
        {
            Invalid = -1,
            Backstabbed
        }

        public enum HandIndex
        {
            MainHand,
            OffHand
        }

        public enum WeaponWieldActionType
        {
            WithAnimation,
            InstantAfterPickUp
        }

        public enum AIStateFlag
        {
            None
        }

        public enum ControllerType
        {
            None,
            AI,
            Player
        }

        private readonly List<AgentComponent> _components = new List<AgentComponent>();
        private EquipmentIndex _wieldedSlot = EquipmentIndex.None;

        internal Agent(Mission mission, int index, string name, bool isMount, Vec3 position)
        {
            Mission = mission;
            Index = index;
            Name = name;
            IsMount = isMount;
            Position = position;
        }

        public Mission Mission { get; }

        public int Index { get; }

        public string Name { get; }

        public bool IsMount { get; }

        public float Health { get; set; } = 100f;

        public float HealthLimit { get; set; } = 100f;

        public AgentState State { get; internal set; } = AgentState.Active;

        public Team Team { get; internal set; }

        public MissionPeer MissionPeer { get; internal set; }

        /// <summary>
        /// Here an agent counts as AI-controlled just when it has no mission peer; the game's Agent
        /// decides this by its controller.
        /// </summary>
        public bool IsAIControlled => MissionPeer == null;

        public MissionEquipment Equipment { get; } = new MissionEquipment();

        public Agent MountAgent { get; private set; }

        public Agent RiderAgent { get; private set; }

        public bool HasMount => MountAgent != null;

        public Vec3 Position { get; private set; }

        public bool IsActive() => State == AgentState.Active;

        public T GetComponent<T>() where T : AgentComponent => _components.OfType<T>().FirstOrDefault();

        public void AddComponent(AgentComponent component) => _components.Add(component);

        public void RemoveComponent(AgentComponent component) => _components.Remove(component);

        /// <summary>
        /// The body is empty in this stub, unlike the game's Agent, which recomputes the agent's
        /// driven properties here.
        /// </summary>
        public void UpdateAgentProperties()
        {
        }

        internal void SetMount(Agent mount)
        {
            MountAgent = mount;
            mount.RiderAgent = this;
        }

        /// <summary>
        /// The agent gets on a new horse.
        /// </summary>
        public void Mount(ItemObject horse)
        {
            SetMount(Mission.AddAgent(horse.Name.ToString(), true, Position));
            Mission.ForEachBehavior(behavior => behavior.OnAgentMount(this));
            Debug.Print(Name + " mounted a " + horse.Name);
        }

        /// <summary>
        /// A rider and its mount move together.
        /// </summary>
        public void TeleportToPosition(Vec3 position)
        {
            Position = position;
            if (MountAgent != null)
            {
                MountAgent.Position = position;
            }
            if (RiderAgent != null)
            {
                RiderAgent.Position = position;
            }
        }

        /// <summary>
        /// The wielded slot stays chosen while it is empty, and is wielded again once it holds a weapon.
        /// </summary>
        public EquipmentIndex GetWieldedItemIndex(HandIndex index) =>
            _wieldedSlot != EquipmentIndex.None && !Equipment[_wieldedSlot].IsEmpty ? _wieldedSlot : EquipmentIndex.None;

        /// <summary>
        /// The slot counts as wielded at once, with no animation and no check that it holds a
        /// weapon.
        /// </summary>
        public void TryToWieldWeaponInSlot(EquipmentIndex slotIndex) => _wieldedSlot = slotIndex;

        /// <summary>
        /// The action type is ignored in this stub; the first filled slot of 0 to 3 is wielded at
        /// once, or none if all four are empty.
        /// </summary>
        public void WieldInitialWeapons(WeaponWieldActionType wieldActionType = WeaponWieldActionType.InstantAfterPickUp)
        {
            _wieldedSlot = Enumerable.Range(0, 4).Select(slot => (EquipmentIndex)slot).FirstOrDefault(slot => !Equipment[slot].IsEmpty, EquipmentIndex.None);
        }

        public void RemoveEquippedWeapon(EquipmentIndex slotIndex) => Equipment[slotIndex] = MissionWeapon.Invalid;

        public void EquipWeaponWithNewEntity(EquipmentIndex slotIndex, ref MissionWeapon weapon) => Equipment[slotIndex] = weapon;

        /// <summary>
        /// The item of the slot falls to the ground at the agent's feet.
        /// </summary>
        public void DropItem(EquipmentIndex itemIndex, WeaponClass pickedUpItemType = WeaponClass.Undefined)
        {
            MissionWeapon weapon = Equipment[itemIndex];
            if (weapon.IsEmpty)
            {
                return;
            }
            RemoveEquippedWeapon(itemIndex);
            SpawnedItemEntity item = Mission.AddItemToGround(weapon, Position);
            Debug.Print(Name + " dropped " + weapon.Item.Name + " as ground item " + item.Id);
            Mission.ItemDropped(this, item);
        }

        /// <summary>
        /// The agent takes a ground item into its first empty weapon slot.
        /// </summary>
        public bool PickUp(SpawnedItemEntity item)
        {
            int slot = Enumerable.Range(0, (int)EquipmentIndex.ExtraWeaponSlot + 1).FirstOrDefault(index => Equipment[index].IsEmpty, -1);
            if (slot < 0 || !Mission.MissionObjects.Remove(item))
            {
                return false;
            }
            Equipment[slot] = item.WeaponCopy;
            Debug.Print(Name + " picked up " + item.WeaponCopy.Item.Name + " (ground item " + item.Id + ")");
            Mission.ItemPickedUp(this, item);
            return true;
        }

        /// <summary>
        /// The kill goes to the agent whose index the blow carries.
        /// </summary>
        public void Die(Blow b, KillInfo overrideKillInfo = KillInfo.Invalid)
        {
            // The override kill info is ignored in this stub; if no agent has the blow's owner
            // index, the agent dies with no killer.
            Mission.RemoveAgent(this, Mission.AllAgents.FirstOrDefault(agent => agent.Index == b.OwnerId), AgentState.Killed);
        }
    }

    public class AgentBuildData
    {
        public AgentBuildData(BasicCharacterObject character)
        {
            AgentCharacter = character;
        }

        public BasicCharacterObject AgentCharacter { get; }

        public Team AgentTeam { get; private set; }

        public MissionPeer AgentMissionPeer { get; private set; }

        public Equipment AgentOverridenSpawnEquipment { get; private set; }

        public Banner AgentBanner { get; private set; }

        public BodyProperties AgentBodyProperties { get; private set; }

        public int AgentVisualsIndex { get; private set; }

        public Vec3? AgentInitialPosition { get; private set; }

        public Vec2? AgentInitialDirection { get; private set; }

        public AgentBuildData Team(Team team)
        {
            AgentTeam = team;
            return this;
        }

        public AgentBuildData MissionPeer(MissionPeer missionPeer)
        {
            AgentMissionPeer = missionPeer;
            return this;
        }

        public AgentBuildData Equipment(Equipment equipment)
        {
            AgentOverridenSpawnEquipment = equipment;
            return this;
        }

        public AgentBuildData Banner(Banner banner)
        {
            AgentBanner = banner;
            return this;
        }

        public AgentBuildData BodyProperties(BodyProperties bodyProperties)
        {
            AgentBodyProperties = bodyProperties;
            return this;
        }

        public AgentBuildData VisualsIndex(int index)
        {
            AgentVisualsIndex = index;
            return this;
        }

        public AgentBuildData InitialPosition(in Vec3 position)
        {
            AgentInitialPosition = position;
            return this;
        }

        public AgentBuildData InitialDirection(in Vec2 direction)
        {
            AgentInitialDirection = direction;
            return this;
        }

        // Looks only: nothing of these is drawn on a server.
        public AgentBuildData TroopOrigin(IAgentOriginBase troopOrigin) => this;

        public AgentBuildData Formation(Formation formation) => this;

        public AgentBuildData IsFemale(bool isFemale) => this;

        public AgentBuildData ClothingColor1(uint color) => this;

        public AgentBuildData ClothingColor2(uint color) => this;

        public AgentBuildData Age(int age) => this;
    }
}

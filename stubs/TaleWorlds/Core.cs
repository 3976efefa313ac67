// Stand-in for the game engine: timers, items, equipment, characters, cultures, peers and their
// components, game models and the object manager.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    /// <summary>
    /// Fires once duration has passed since its start; an auto-resetting timer starts again then.
    /// </summary>
    public class Timer
    {
        private readonly bool _autoReset;
        private float _startTime;
        private float _duration;

        public Timer(float gameTime, float duration, bool autoReset = true)
        {
            _startTime = gameTime;
            _duration = duration;
            _autoReset = autoReset;
        }

        public bool Check(float gameTime)
        {
            if (gameTime - _startTime < _duration)
            {
                return false;
            }
            if (_autoReset)
            {
                _startTime = gameTime;
            }
            return true;
        }

        public void Reset(float gameTime, float newDuration)
        {
            _startTime = gameTime;
            _duration = newDuration;
        }
    }

    public class WeaponComponentData
    {
        public bool IsMeleeWeapon { get; set; }
    }

    public class ItemModifier
    {
    }

    public class ItemObject : MBObjectBase
    {
        public enum ItemTypeEnum
        {
            Invalid,
            Horse,
            OneHandedWeapon,
            Musket,
            Banner
        }

        public TextObject Name { get; set; }

        public ItemTypeEnum Type { get; set; }

        public ItemTypeEnum ItemType => Type;

        public WeaponComponentData PrimaryWeapon { get; set; }
    }

    public enum EquipmentIndex
    {
        None = -1,
        Weapon0,
        Weapon1,
        Weapon2,
        Weapon3,
        ExtraWeaponSlot,
        Horse = 10
    }

    public struct EquipmentElement
    {
        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public ItemObject Item { get; }
    }

    public class Equipment
    {
        private readonly EquipmentElement[] _elements = new EquipmentElement[12];

        public EquipmentElement this[int index]
        {
            get => _elements[index];
            set => _elements[index] = value;
        }

        public EquipmentElement this[EquipmentIndex index]
        {
            get => _elements[(int)index];
            set => _elements[(int)index] = value;
        }

        public Equipment Clone()
        {
            Equipment clone = new Equipment();
            _elements.CopyTo(clone._elements, 0);
            return clone;
        }
    }

    public class BasicCharacterObject : MBObjectBase
    {
        public Equipment Equipment { get; set; } = new Equipment();

        public bool IsFemale { get; set; }
    }

    public class BasicCultureObject : MBObjectBase
    {
        public uint Color { get; set; }
        public uint Color2 { get; set; }
        public uint ClothAlternativeColor { get; set; }
        public uint ClothAlternativeColor2 { get; set; }
        public uint BackgroundColor1 { get; set; }
        public uint ForegroundColor1 { get; set; }
        public uint BackgroundColor2 { get; set; }
        public uint ForegroundColor2 { get; set; }
        public string BannerKey { get; set; } = "";
    }

    public class Banner
    {
        public Banner(string bannerKey, uint backgroundColor, uint foregroundColor)
        {
            // The colours are ignored in this stub, so BannerCode is the key unchanged, where the
            // game's banner applies both colours to its data.
            BannerCode = bannerKey;
        }

        public string BannerCode { get; }
    }

    public enum BattleSideEnum
    {
        None = -1,
        Defender,
        Attacker
    }

    public enum WeaponClass
    {
        Undefined
    }

    public enum MissionMode
    {
        StartUp,
        Battle
    }

    public enum AgentState
    {
        None,
        Active,
        Killed,
        Deleted
    }

    public struct BodyProperties
    {
        public BodyProperties(float age)
        {
            Age = age;
        }

        public float Age { get; }
    }

    public interface IAgentOriginBase
    {
    }

    public class BasicBattleAgentOrigin : IAgentOriginBase
    {
        /// <summary>
        /// The troop is dropped in this stub, where the game's origin keeps it as the agent's
        /// troop.
        /// </summary>
        public BasicBattleAgentOrigin(BasicCharacterObject troop)
        {
        }
    }

    /// <summary>
    /// A part of a peer's state; every component of one peer shares the peer's component list.
    /// </summary>
    public abstract class PeerComponent
    {
        public VirtualPlayer Peer { get; internal set; }

        public T GetComponent<T>() where T : PeerComponent => Peer.GetComponent<T>();

        public NetworkCommunicator GetNetworkPeer() => Peer.Communicator;
    }

    public class VirtualPlayer
    {
        private readonly List<PeerComponent> _components = new List<PeerComponent>();

        internal VirtualPlayer(NetworkCommunicator communicator, string userName)
        {
            Communicator = communicator;
            UserName = userName;
        }

        public NetworkCommunicator Communicator { get; }

        public string UserName { get; }

        /// <summary>
        /// This and IsFemale are fixed in this stub, an empty code and a male body whatever the
        /// player chose, where the game's peer reports the player's own.
        /// </summary>
        public string BannerCode => "";

        public bool IsFemale => false;

        public T GetComponent<T>() where T : PeerComponent => _components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : PeerComponent, new()
        {
            T component = new T { Peer = this };
            _components.Add(component);
            return component;
        }
    }

    public class Game
    {
    }

    public abstract class GameModel
    {
    }

    public interface IGameStarter
    {
        void AddModel(GameModel model);
    }

    public class BasicGameStarter : IGameStarter
    {
        public List<GameModel> Models { get; } = new List<GameModel>();

        public void AddModel(GameModel model) => Models.Add(model);
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
    }

    /// <summary>
    /// Every registered object, by type and id, in the order of registration.
    /// </summary>
    public class MBObjectManager
    {
        private readonly List<MBObjectBase> _objects = new List<MBObjectBase>();

        public static MBObjectManager Instance { get; } = new MBObjectManager();

        public T RegisterObject<T>(T obj) where T : MBObjectBase
        {
            _objects.Add(obj);
            return obj;
        }

        public T GetObject<T>(string objectName) where T : MBObjectBase => GetObjects<T>().FirstOrDefault(obj => obj.StringId == objectName);

        public IEnumerable<T> GetObjects<T>() where T : MBObjectBase => _objects.OfType<T>();
    }
}

// Stand-in for the game's content: the items, cultures and classes that a real server reads from
// the game's data, and the scene the game modes are played on.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using static TaleWorlds.MountAndBlade.MultiplayerClassDivisions;

namespace DedicatedServer
{
    public static class World
    {
        public const string SceneName = "mp_field";

        /// <summary>
        /// Each culture's classes by troop type, in the order of the module's troop types for the
        /// culture's nation.
        /// </summary>
        private static readonly Dictionary<string, string[]> ClassesOfCulture = new Dictionary<string, string[]>
        {
            ["vlandia"] = new[] { "Line", "Light", "Skirmish", "Artillery", "Cavalry", "Specialist", "Guard" },
            ["battania"] = new[] { "Line", "Skirmish", "Light", "Cavalry", "Artillery", "Guard" },
            ["empire"] = new[] { "Line", "Light", "Cavalry", "Skirmish", "Artillery", "Guard", "Specialist" },
            ["khuzait"] = new[] { "Line", "Guard", "Light", "Skirmish", "Cavalry", "Artillery" },
            ["sturgia"] = new[] { "Line", "Light", "Skirmish", "Cavalry", "Cavalry", "Artillery" },
            ["aserai"] = new[] { "Line", "Skirmish", "Cavalry", "Light", "Specialist", "Artillery" }
        };

        public static void Register()
        {
            MBObjectManager objects = MBObjectManager.Instance;
            ItemObject bandage = objects.RegisterObject(Item("Bandage", ItemObject.ItemTypeEnum.OneHandedWeapon, true));
            ItemObject sword = objects.RegisterObject(Item("Sword", ItemObject.ItemTypeEnum.OneHandedWeapon, true));
            ItemObject musket = objects.RegisterObject(Item("Musket", ItemObject.ItemTypeEnum.Musket, false));
            objects.RegisterObject(Item("Musket_Bayonet", ItemObject.ItemTypeEnum.Musket, false));
            ItemObject banner = objects.RegisterObject(Item("Banner", ItemObject.ItemTypeEnum.Banner, false));
            ItemObject horse = objects.RegisterObject(Item("Horse", ItemObject.ItemTypeEnum.Horse, false));
            uint color = 0xFF000000;
            foreach (KeyValuePair<string, string[]> cultureClasses in ClassesOfCulture)
            {
                color += 0x111111;
                BasicCultureObject culture = objects.RegisterObject(new BasicCultureObject
                {
                    StringId = cultureClasses.Key, Color = color, Color2 = ~color, ClothAlternativeColor = ~color, ClothAlternativeColor2 = color,
                    BackgroundColor1 = color, ForegroundColor1 = ~color, BackgroundColor2 = ~color, ForegroundColor2 = color
                });
                for (int i = 0; i < cultureClasses.Value.Length; i++)
                {
                    string type = cultureClasses.Value[i];
                    BasicCharacterObject character = objects.RegisterObject(new BasicCharacterObject { StringId = cultureClasses.Key + "_" + i + "_" + type.ToLowerInvariant() });
                    // Every class gets the same kit apart from this first weapon and the Cavalry
                    // horse, unlike the game's class data, which gives each class its own
                    // equipment.
                    character.Equipment[EquipmentIndex.Weapon0] = new EquipmentElement(type == "Cavalry" || type == "Artillery" ? sword : musket);
                    character.Equipment[EquipmentIndex.Weapon1] = new EquipmentElement(bandage);
                    character.Equipment[EquipmentIndex.Weapon2] = new EquipmentElement(sword);
                    character.Equipment[EquipmentIndex.ExtraWeaponSlot] = new EquipmentElement(banner);
                    if (type == "Cavalry")
                    {
                        character.Equipment[EquipmentIndex.Horse] = new EquipmentElement(horse);
                    }
                    // The costs are fixed, 100 for class 0 and 150 for every other class, rather
                    // than read from the game's class data.
                    objects.RegisterObject(new MPHeroClass { StringId = character.StringId, Culture = culture, HeroCharacter = character, TroopCasualCost = i == 0 ? 100 : 150 });
                }
            }
            // The scene has only four spawn points, two for the attacker side and two for the
            // defender side, 200 units apart.
            Scene scene = new Scene();
            scene.Entities.Add(new GameEntity(new Vec3(10f, 10f), "spawnpoint", "attacker"));
            scene.Entities.Add(new GameEntity(new Vec3(20f, 10f), "spawnpoint", "attacker"));
            scene.Entities.Add(new GameEntity(new Vec3(10f, 210f), "spawnpoint", "defender"));
            scene.Entities.Add(new GameEntity(new Vec3(20f, 210f), "spawnpoint", "defender"));
            Scene.Scenes[SceneName] = scene;
        }

        /// <summary>
        /// An item's id and name are the same word.
        /// </summary>
        private static ItemObject Item(string id, ItemObject.ItemTypeEnum type, bool isMelee) => new ItemObject
        {
            StringId = id, Name = new TextObject(id), Type = type, PrimaryWeapon = new WeaponComponentData { IsMeleeWeapon = isMelee }
        };
    }
}

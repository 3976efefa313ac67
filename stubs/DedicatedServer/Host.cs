// Stand-in for the game's dedicated server: loads a module as the server does, starts the
// multiplayer game and a game mode, and plays the part of the clients through text commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NetworkMessages.FromClient;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Network.Messages;
using TaleWorlds.ObjectSystem;
using TaleWorlds.PlayerServices;

namespace DedicatedServer
{
    public class Host
    {
        public const int HotkeyMessageType = 1;

        private readonly Dictionary<string, NetworkCommunicator> _players = new Dictionary<string, NetworkCommunicator>();

        private Host()
        {
        }

        /// <summary>
        /// The game's server takes connections over the network and ticks its mission on its own,
        /// but here players exist only through join, and the mission moves only on a tick command.
        /// </summary>
        public IReadOnlyDictionary<string, NetworkCommunicator> Players => _players;

        /// <summary>
        /// Marks this process as the server, loads the module in the folder by its SubModule.xml,
        /// registers the world's content and starts the multiplayer game. Once a process.
        /// </summary>
        public static Host Load(string moduleFolder)
        {
            GameNetwork.IsServer = true;
            XElement module = XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Root;
            ModuleHelper.AddModule(Value(module, "Id"), Path.GetFullPath(moduleFolder));
            List<MBSubModuleBase> subModules = new List<MBSubModuleBase>();
            foreach (XElement subModule in module.Descendants("SubModule"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(moduleFolder, Value(subModule, "DLLName")));
                subModules.Add((MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value(subModule, "SubModuleClassType"), true)));
            }
            subModules.ForEach(subModule => subModule.OnSubModuleLoad());
            World.Register();
            BasicGameStarter starter = new BasicGameStarter();
            subModules.ForEach(subModule => subModule.OnMultiplayerGameStart(new Game(), starter));
            MissionGameModels.Current = new MissionGameModels(starter.Models);
            new ChatBox();
            Host host = new Host();
            GameNetwork.MessageReachedClient += host.PrintMessage;
            return host;
        }

        private static string Value(XElement element, string name) => element.Element(name).Attribute("value").Value;

        /// <summary>
        /// The players of a running mission leave, and the mode starts anew on the scene.
        /// </summary>
        public void StartMission(string mode, string culture1, string culture2)
        {
            if (!TaleWorlds.MountAndBlade.Module.CurrentModule.MultiplayerGameModeNames.Contains(mode))
            {
                throw new ArgumentException("unknown game mode " + mode + "; the module registers " + string.Join(", ", TaleWorlds.MountAndBlade.Module.CurrentModule.MultiplayerGameModeNames));
            }
            foreach (NetworkCommunicator peer in _players.Values)
            {
                GameNetwork.DisconnectClient(peer);
            }
            _players.Clear();
            MultiplayerOptions.OptionType.CultureTeam1.SetValue(culture1);
            MultiplayerOptions.OptionType.CultureTeam2.SetValue(culture2);
            TaleWorlds.MountAndBlade.Module.CurrentModule.StartMultiplayerGame(mode, World.SceneName);
        }

        /// <summary>
        /// Runs one command; a bad one prints an error and changes nothing more.
        /// </summary>
        public void Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            try
            {
                Run(words);
            }
            catch (Exception exception)
            {
                Exception cause = exception is TargetInvocationException ? exception.InnerException : exception;
                Console.WriteLine("error: " + cause.Message);
            }
        }

        private void Run(string[] words)
        {
            Mission mission = Mission.Current;
            switch (words[0])
            {
                case "join" when words.Length == 3:
                    if (_players.ContainsKey(words[1]))
                    {
                        throw new ArgumentException(words[1] + " has joined already");
                    }
                    _players[words[1]] = GameNetwork.ConnectClient(new PlayerConnectionInfo(new PlayerId(ulong.Parse(words[2])), words[1]));
                    break;
                case "leave" when words.Length == 2:
                    GameNetwork.DisconnectClient(Player(words[1]));
                    _players.Remove(words[1]);
                    break;
                case "team" when words.Length == 3:
                    Team team = words[2] switch
                    {
                        "attacker" => mission.AttackerTeam,
                        "defender" => mission.DefenderTeam,
                        "spectator" => mission.SpectatorTeam,
                        _ => throw new ArgumentException("no team " + words[2])
                    };
                    mission.GetMissionBehavior<MultiplayerTeamSelectComponent>().ChangeTeamServer(Player(words[1]), team);
                    break;
                case "class" when words.Length == 3:
                    MissionPeer missionPeer = Player(words[1]).GetComponent<MissionPeer>();
                    missionPeer.SelectedTroopIndex = int.Parse(words[2]);
                    Console.WriteLine(words[1] + " has class " + missionPeer.SelectedTroopIndex + " "
                        + MultiplayerClassDivisions.GetMPHeroClassForPeer(missionPeer)?.StringId);
                    break;
                case "chat" when words.Length >= 3:
                    GameNetwork.HandleClientMessage(Player(words[1]), new PlayerMessageAll(string.Join(" ", words.Skip(2))));
                    break;
                case "key" when words.Length == 3:
                    Type hotkeyMessage = GameNetwork.HandledMessageTypes.Single(type => type.GetConstructor(new[] { typeof(int), typeof(int) }) != null);
                    GameNetwork.HandleClientMessage(Player(words[1]), (GameNetworkMessage)Activator.CreateInstance(hotkeyMessage, HotkeyMessageType, int.Parse(words[2])));
                    break;
                case "tick" when words.Length == 2:
                    // Time moves in fixed steps of 0.1 seconds, rounded to the nearest count:
                    // "tick 0.26" runs 3 ticks and "tick 0.04" runs none.
                    int steps = (int)Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) * 10);
                    for (int i = 0; i < steps; i++)
                    {
                        Mission.Current.Tick(0.1f);
                    }
                    break;
                case "hit" when words.Length == 4 || words.Length == 5 && words[4] == "alt":
                    mission.HitAgent(AgentOf(words[1]), AgentOf(words[2]), float.Parse(words[3], CultureInfo.InvariantCulture), words.Length == 5, false);
                    break;
                case "shoot" when words.Length == 4:
                    mission.HitAgent(AgentOf(words[1]), AgentOf(words[2]), float.Parse(words[3], CultureInfo.InvariantCulture), false, true);
                    break;
                case "wield" when words.Length == 3:
                    AgentOf(words[1]).TryToWieldWeaponInSlot(Slot(words[2]));
                    break;
                case "drop" when words.Length == 3:
                    AgentOf(words[1]).DropItem(Slot(words[2]));
                    break;
                case "pickup" when words.Length == 3:
                    SpawnedItemEntity item = mission.MissionObjects.OfType<SpawnedItemEntity>().FirstOrDefault(groundItem => groundItem.Id == int.Parse(words[2]))
                        ?? throw new ArgumentException("no ground item " + words[2]);
                    if (!AgentOf(words[1]).PickUp(item))
                    {
                        throw new ArgumentException(words[1] + " has no free slot");
                    }
                    break;
                case "mount" when words.Length == 2:
                    AgentOf(words[1]).Mount(MBObjectManager.Instance.GetObject<ItemObject>("Horse"));
                    break;
                case "move" when words.Length == 4:
                    AgentOf(words[1]).TeleportToPosition(new Vec3(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
                    break;
                case "status" when words.Length == 1:
                    PrintStatus(mission);
                    break;
                default:
                    throw new ArgumentException("unknown command or wrong arguments: " + string.Join(" ", words));
            }
        }

        private NetworkCommunicator Player(string handle) =>
            _players.TryGetValue(handle, out NetworkCommunicator peer) ? peer : throw new ArgumentException("no player " + handle);

        private Agent AgentOf(string handle) => Player(handle).ControlledAgent ?? throw new ArgumentException(handle + " has no agent");

        private static EquipmentIndex Slot(string word) =>
            int.TryParse(word, out int slot) && slot >= 0 && slot <= 4 ? (EquipmentIndex)slot : throw new ArgumentException("no slot " + word);

        private string HandleOf(NetworkCommunicator peer) => _players.FirstOrDefault(player => player.Value == peer).Key ?? peer?.UserName;

        private string Describe(object value) => value switch
        {
            null => "null",
            Agent agent => agent.MissionPeer != null ? HandleOf(agent.MissionPeer.GetNetworkPeer()) : agent.Name,
            NetworkCommunicator peer => HandleOf(peer),
            _ => value.ToString()
        };

        /// <summary>
        /// Prints what reaches a client of the module's own messages: the class and each field.
        /// </summary>
        private void PrintMessage(NetworkCommunicator receiver, GameNetworkMessage message)
        {
            if (message.GetType().Assembly == typeof(GameNetworkMessage).Assembly)
            {
                return;
            }
            Console.WriteLine("to " + HandleOf(receiver) + ": " + message.GetType().Name + " "
                + string.Join(" ", message.GetType().GetProperties().Select(property => property.Name + "=" + Describe(property.GetValue(message)))));
        }

        private void PrintStatus(Mission mission)
        {
            foreach (Agent agent in mission.AllAgents.Where(agent => agent.IsActive() && !agent.IsMount))
            {
                EquipmentIndex wielded = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
                Console.WriteLine("agent " + Describe(agent) + ": " + agent.Team?.Side + ", health " + agent.Health + "/" + agent.HealthLimit + ", at " + agent.Position
                    + ", items " + string.Join(" ", Enumerable.Range(0, 5).Where(slot => !agent.Equipment[slot].IsEmpty).Select(slot => slot + ":" + agent.Equipment[slot].Item.Name))
                    + (wielded == EquipmentIndex.None ? "" : ", wields " + (int)wielded) + (agent.HasMount ? ", mounted" : ""));
            }
            foreach (SpawnedItemEntity item in mission.MissionObjects.OfType<SpawnedItemEntity>())
            {
                Console.WriteLine("ground item " + item.Id + ": " + item.WeaponCopy.Item.Name + " at " + item.Position);
            }
            MissionScoreboardComponent scoreboard = mission.GetMissionBehavior<MissionScoreboardComponent>();
            Console.WriteLine("score " + string.Join(", ", scoreboard.Sides.Select(side => side.Side + " " + side.SideScore)));
            foreach (MissionPeer player in scoreboard.Sides.SelectMany(side => side.Players))
            {
                Console.WriteLine("scoreboard " + player.Team.Side + ": "
                    + string.Join(" ", scoreboard.Headers.Select(header => header.Id + "=" + header.GetValueOf(player)).Where(cell => !cell.EndsWith("="))));
            }
            foreach (KeyValuePair<string, NetworkCommunicator> player in _players)
            {
                MissionPeer missionPeer = player.Value.GetComponent<MissionPeer>();
                Console.WriteLine("player " + player.Key + " (" + player.Value.UserName + "): team " + (missionPeer.Team?.Side.ToString() ?? "none")
                    + ", class " + missionPeer.SelectedTroopIndex + ", gold " + (player.Value.GetComponent<MissionRepresentativeBase>()?.Gold.ToString() ?? "none"));
            }
        }
    }
}

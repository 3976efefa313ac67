// Stand-in for the game engine: the server's peers, their join and leave, module events and the
// wire they cross, handler registration, chat, and the engine's own messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using NetworkMessages.FromClient;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Network.Messages;
using TaleWorlds.PlayerServices;

namespace TaleWorlds.MountAndBlade.Network.Messages
{
    /// <summary>
    /// A message crosses the wire as the bytes its OnWrite puts there; the receiver builds a new
    /// message of the same type and fills it with OnRead.
    /// </summary>
    public abstract class GameNetworkMessage
    {
        private static BinaryWriter _writer;
        private static BinaryReader _reader;

        protected abstract bool OnRead();

        protected abstract void OnWrite();

        internal GameNetworkMessage CrossWire()
        {
            MemoryStream stream = new MemoryStream();
            _writer = new BinaryWriter(stream);
            OnWrite();
            GameNetworkMessage received = (GameNetworkMessage)Activator.CreateInstance(GetType(), true);
            _reader = new BinaryReader(new MemoryStream(stream.ToArray()));
            bool valid = received.OnRead();
            return valid ? received : null;
        }

        public static void WriteIntToPacket(int value) => _writer.Write(value);

        /// <summary>
        /// The game's ReadIntFromPacket takes a CompressionInfo and marks the read invalid for a
        /// value outside its range. This stub reads a plain 32-bit int and fails only at the end of
        /// the stream, so any value passes.
        /// </summary>
        public static int ReadIntFromPacket(ref bool bufferReadValid)
        {
            try
            {
                return _reader.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                bufferReadValid = false;
                return 0;
            }
        }

        public static void WriteStringToPacket(string value)
        {
            _writer.Write(value != null);
            _writer.Write(value ?? "");
        }

        public static string ReadStringFromPacket(ref bool bufferReadValid)
        {
            try
            {
                bool present = _reader.ReadBoolean();
                string value = _reader.ReadString();
                return present ? value : null;
            }
            catch (EndOfStreamException)
            {
                bufferReadValid = false;
                return null;
            }
        }

        public static void WriteAgentReferenceToPacket(Agent agent) => WriteIntToPacket(agent?.Index ?? -1);

        public static Agent ReadAgentReferenceFromPacket(ref bool bufferReadValid)
        {
            int index = ReadIntFromPacket(ref bufferReadValid);
            return Mission.Current?.AllAgents.FirstOrDefault(agent => agent.Index == index);
        }

        public static void WriteNetworkPeerReferenceToPacket(NetworkCommunicator peer) => WriteIntToPacket(peer?.Index ?? -1);

        public static NetworkCommunicator ReadNetworkPeerReferenceFromPacket(ref bool bufferReadValid)
        {
            int index = ReadIntFromPacket(ref bufferReadValid);
            return GameNetwork.NetworkPeers.FirstOrDefault(peer => peer.Index == index);
        }

        public static void WriteMissionObjectReferenceToPacket(MissionObject missionObject) => WriteIntToPacket(missionObject?.Id ?? -1);

        public static MissionObject ReadMissionObjectReferenceFromPacket(ref bool bufferReadValid)
        {
            int id = ReadIntFromPacket(ref bufferReadValid);
            return Mission.Current?.MissionObjects.FirstOrDefault(missionObject => missionObject.Id == id);
        }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public class PlayerConnectionInfo
    {
        public PlayerConnectionInfo(PlayerId playerID, string name)
        {
            PlayerID = playerID;
            Name = name;
        }

        public PlayerId PlayerID { get; }

        public string Name { get; set; }
    }

    public class NetworkCommunicator
    {
        internal NetworkCommunicator(int index, PlayerConnectionInfo playerConnectionInfo)
        {
            Index = index;
            PlayerConnectionInfo = playerConnectionInfo;
            VirtualPlayer = new VirtualPlayer(this, playerConnectionInfo.Name);
        }

        public int Index { get; }

        public PlayerConnectionInfo PlayerConnectionInfo { get; }

        public VirtualPlayer VirtualPlayer { get; }

        public string UserName => VirtualPlayer.UserName;

        public bool IsSynchronized { get; internal set; }

        public bool IsConnectionActive { get; internal set; } = true;

        public Agent ControlledAgent => GetComponent<MissionPeer>()?.ControlledAgent;

        public T GetComponent<T>() where T : PeerComponent => VirtualPlayer.GetComponent<T>();

        public T AddComponent<T>() where T : PeerComponent, new() => VirtualPlayer.AddComponent<T>();
    }

    public static class GameNetwork
    {
        /// <summary>
        /// This stub defines only ExcludeOtherTeamPlayers, while the game's EventBroadcastFlags has
        /// more members, such as one that leaves out the target player.
        /// </summary>
        [Flags]
        public enum EventBroadcastFlags
        {
            None = 0,
            ExcludeOtherTeamPlayers = 1
        }

        private static readonly Dictionary<Type, List<Delegate>> Handlers = new Dictionary<Type, List<Delegate>>();
        private static readonly List<GameNetworkMessage> Written = new List<GameNetworkMessage>();
        private static NetworkCommunicator _eventReceiver;
        private static int _nextPeerIndex;

        public static bool IsServer { get; set; }

        public static bool IsClient { get; set; }

        public static bool IsServerOrRecorder => IsServer;

        /// <summary>
        /// On a client, the peer of this client: what it sends comes from this peer.
        /// </summary>
        public static NetworkCommunicator MyPeer { get; set; }

        public static List<NetworkCommunicator> NetworkPeers { get; } = new List<NetworkCommunicator>();

        /// <summary>
        /// Raised for every message that reaches a client, as the client has read it.
        /// </summary>
        public static event Action<NetworkCommunicator, GameNetworkMessage> MessageReachedClient;

        /// <summary>
        /// The message types that have a handler registered in this process.
        /// </summary>
        public static IEnumerable<Type> HandledMessageTypes => Handlers.Where(entry => entry.Value.Count > 0).Select(entry => entry.Key);

        public static void BeginModuleEventAsServer(NetworkCommunicator communicator) => _eventReceiver = communicator;

        public static void EndModuleEventAsServer() => SendWrittenTo(new[] { _eventReceiver });

        /// <summary>
        /// Empty in this stub, where the game starts a packet to send over the network here. In
        /// this stub, whatever WriteMessage adds is gathered anyway, and EndBroadcastModuleEvent
        /// delivers it inside this process.
        /// </summary>
        public static void BeginBroadcastModuleEvent()
        {
        }

        /// <summary>
        /// The game sends the gathered messages over the network. This stub instead writes each
        /// message and reads it back in-process for every synchronized peer, keeping only peers on
        /// targetPlayer's team when ExcludeOtherTeamPlayers is set, then raises
        /// MessageReachedClient and calls the one-argument handlers registered here.
        /// </summary>
        public static void EndBroadcastModuleEvent(EventBroadcastFlags broadcastFlags, NetworkCommunicator targetPlayer = null)
        {
            Team team = targetPlayer?.GetComponent<MissionPeer>()?.Team;
            SendWrittenTo(NetworkPeers.Where(peer => peer.IsSynchronized
                && (!broadcastFlags.HasFlag(EventBroadcastFlags.ExcludeOtherTeamPlayers) || peer.GetComponent<MissionPeer>()?.Team == team)).ToList());
        }

        public static void BeginModuleEventAsClient()
        {
        }

        /// <summary>
        /// The game sends the written messages to the server. This stub runs them at once through
        /// HandleClientMessage as coming from MyPeer, so the server handlers run inside this call.
        /// </summary>
        public static void EndModuleEventAsClient()
        {
            List<GameNetworkMessage> messages = Written.ToList();
            Written.Clear();
            messages.ForEach(message => HandleClientMessage(MyPeer, message));
        }

        public static void WriteMessage(GameNetworkMessage message) => Written.Add(message);

        /// <summary>
        /// A message that a client sent arrives at the server's handlers for its type.
        /// </summary>
        public static void HandleClientMessage(NetworkCommunicator fromPeer, GameNetworkMessage message)
        {
            GameNetworkMessage received = message.CrossWire();
            foreach (Delegate handler in HandlersOf(received).Where(handler => handler.Method.GetParameters().Length == 2))
            {
                handler.DynamicInvoke(fromPeer, received);
            }
        }

        private static void SendWrittenTo(IEnumerable<NetworkCommunicator> receivers)
        {
            List<GameNetworkMessage> messages = Written.ToList();
            Written.Clear();
            foreach (NetworkCommunicator receiver in receivers)
            {
                foreach (GameNetworkMessage received in messages.Select(message => message.CrossWire()).Where(received => received != null))
                {
                    MessageReachedClient?.Invoke(receiver, received);
                    foreach (Delegate handler in HandlersOf(received).Where(handler => handler.Method.GetParameters().Length == 1))
                    {
                        handler.DynamicInvoke(received);
                    }
                }
            }
        }

        private static List<Delegate> HandlersOf(GameNetworkMessage message) =>
            message != null && Handlers.TryGetValue(message.GetType(), out List<Delegate> handlers) ? handlers.ToList() : new List<Delegate>();

        /// <summary>
        /// This stub ignores serverPeer and isAdmin, which the game uses in setting up the peer;
        /// here the peer is only numbered from zero upward and added to NetworkPeers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NetworkCommunicator AddNewPlayerOnServer(PlayerConnectionInfo playerConnectionInfo, bool serverPeer, bool isAdmin)
        {
            NetworkCommunicator peer = new NetworkCommunicator(_nextPeerIndex++, playerConnectionInfo);
            NetworkPeers.Add(peer);
            return peer;
        }

        /// <summary>
        /// A client connects, loads the mission and is synchronized, with the mission's network
        /// behaviours told of each step. It starts as a spectator.
        /// </summary>
        public static NetworkCommunicator ConnectClient(PlayerConnectionInfo playerConnectionInfo)
        {
            List<MissionNetwork> behaviors = Mission.Current.MissionBehaviors.OfType<MissionNetwork>().ToList();
            behaviors.ForEach(behavior => behavior.NewClientConnect(playerConnectionInfo));
            NetworkCommunicator peer = AddNewPlayerOnServer(playerConnectionInfo, false, false);
            peer.AddComponent<MissionPeer>().Team = Mission.Current.SpectatorTeam;
            behaviors.ForEach(behavior => behavior.EarlyNewClientAfterLoadingFinished(peer));
            behaviors.ForEach(behavior => behavior.NewClientAfterLoadingFinished(peer));
            behaviors.ForEach(behavior => behavior.LateNewClientAfterLoadingFinished(peer));
            peer.IsSynchronized = true;
            Debug.Print(peer.UserName + " joined the server");
            behaviors.ForEach(behavior => behavior.NewClientAfterSynchronized(peer));
            behaviors.ForEach(behavior => behavior.LateNewClientAfterSynchronized(peer));
            Mission.Current.MissionBehaviors.ToList().ForEach(behavior => behavior.OnPlayerConnectedToServer(peer));
            return peer;
        }

        public static void DisconnectClient(NetworkCommunicator peer)
        {
            List<MissionNetwork> behaviors = Mission.Current.MissionBehaviors.OfType<MissionNetwork>().ToList();
            behaviors.ForEach(behavior => behavior.EarlyPlayerDisconnect(peer));
            Mission.Current.MissionBehaviors.ToList().ForEach(behavior => behavior.OnPlayerDisconnectedFromServer(peer));
            behaviors.ForEach(behavior => behavior.PlayerDisconnect(peer));
            if (peer.ControlledAgent != null)
            {
                Mission.Current.RemoveAgent(peer.ControlledAgent, null, AgentState.Deleted);
            }
            peer.IsSynchronized = false;
            peer.IsConnectionActive = false;
            NetworkPeers.Remove(peer);
            Debug.Print(peer.UserName + " left the server");
        }

        public class NetworkMessageHandlerRegisterer
        {
            public enum RegisterMode
            {
                Add,
                Remove
            }

            private readonly RegisterMode _registerMode;

            public NetworkMessageHandlerRegisterer(RegisterMode definitionMode)
            {
                _registerMode = definitionMode;
            }

            /// <summary>
            /// A handler of messages that the server sends to this client.
            /// </summary>
            public void Register<T>(Action<T> handler) where T : GameNetworkMessage => Change(typeof(T), handler);

            /// <summary>
            /// A handler of messages that a client sends to this server; it tells whether the
            /// message was taken.
            /// </summary>
            public void Register<T>(Func<NetworkCommunicator, T, bool> handler) where T : GameNetworkMessage => Change(typeof(T), handler);

            private void Change(Type messageType, Delegate handler)
            {
                if (!Handlers.TryGetValue(messageType, out List<Delegate> handlers))
                {
                    Handlers[messageType] = handlers = new List<Delegate>();
                }
                if (_registerMode == RegisterMode.Add)
                {
                    handlers.Add(handler);
                }
                else
                {
                    handlers.Remove(handler);
                }
            }
        }

        public class NetworkMessageHandlerRegistererContainer : NetworkMessageHandlerRegisterer
        {
            public NetworkMessageHandlerRegistererContainer(RegisterMode definitionMode) : base(definitionMode)
            {
            }
        }
    }

    /// <summary>
    /// Takes the chat lines that clients send and relays them to their receivers.
    /// </summary>
    public class ChatBox
    {
        public ChatBox()
        {
            new GameNetwork.NetworkMessageHandlerRegisterer(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Add)
                .Register<PlayerMessageAll>(HandleClientEventPlayerMessageAll);
        }

        private bool HandleClientEventPlayerMessageAll(NetworkCommunicator networkPeer, PlayerMessageAll message)
        {
            ServerPrepareAndSendMessage(networkPeer, false, message.Message,
                GameNetwork.NetworkPeers.Where(peer => peer.IsSynchronized).Select(peer => peer.VirtualPlayer).ToList());
            return true;
        }

        /// <summary>
        /// In this stub the chat line is only printed with its receiver count, whereas the game
        /// sends it on to the receivers' clients.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ServerPrepareAndSendMessage(NetworkCommunicator fromPeer, bool toTeamOnly, string message, List<VirtualPlayer> receiverList)
        {
            Debug.Print("[chat to " + receiverList.Count + "] " + fromPeer.UserName + ": " + message);
        }
    }
}

namespace NetworkMessages.FromClient
{
    public sealed class PlayerMessageAll : GameNetworkMessage
    {
        private PlayerMessageAll()
        {
        }

        public PlayerMessageAll(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Message = ReadStringFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite() => WriteStringToPacket(Message);
    }
}

namespace NetworkMessages.FromServer
{
    public sealed class SyncGoldsForSkirmish : GameNetworkMessage
    {
        private SyncGoldsForSkirmish()
        {
        }

        public SyncGoldsForSkirmish(VirtualPlayer peer, int goldAmount)
        {
            VirtualPlayer = peer;
            GoldAmount = goldAmount;
        }

        public VirtualPlayer VirtualPlayer { get; private set; }

        public int GoldAmount { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            VirtualPlayer = ReadNetworkPeerReferenceFromPacket(ref valid)?.VirtualPlayer;
            GoldAmount = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteNetworkPeerReferenceToPacket(VirtualPlayer.Communicator);
            WriteIntToPacket(GoldAmount);
        }
    }

    public sealed class UpdateSelectedTroopIndex : GameNetworkMessage
    {
        private UpdateSelectedTroopIndex()
        {
        }

        public UpdateSelectedTroopIndex(NetworkCommunicator peer, int selectedTroopIndex)
        {
            Peer = peer;
            SelectedTroopIndex = selectedTroopIndex;
        }

        public NetworkCommunicator Peer { get; private set; }

        public int SelectedTroopIndex { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Peer = ReadNetworkPeerReferenceFromPacket(ref valid);
            SelectedTroopIndex = ReadIntFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite()
        {
            WriteNetworkPeerReferenceToPacket(Peer);
            WriteIntToPacket(SelectedTroopIndex);
        }
    }

    public sealed class SyncPerksForCurrentlySelectedTroop : GameNetworkMessage
    {
        private SyncPerksForCurrentlySelectedTroop()
        {
        }

        public SyncPerksForCurrentlySelectedTroop(NetworkCommunicator peer, List<int> selectedPerks)
        {
            Peer = peer;
            SelectedPerks = selectedPerks;
        }

        public NetworkCommunicator Peer { get; private set; }

        public List<int> SelectedPerks { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Peer = ReadNetworkPeerReferenceFromPacket(ref valid);
            int count = ReadIntFromPacket(ref valid);
            SelectedPerks = Enumerable.Range(0, Math.Max(count, 0)).Select(_ => ReadIntFromPacket(ref valid)).ToList();
            return valid;
        }

        protected override void OnWrite()
        {
            WriteNetworkPeerReferenceToPacket(Peer);
            WriteIntToPacket(SelectedPerks.Count);
            SelectedPerks.ForEach(WriteIntToPacket);
        }
    }

    public sealed class RemoveAgentVisualsForPeer : GameNetworkMessage
    {
        private RemoveAgentVisualsForPeer()
        {
        }

        public RemoveAgentVisualsForPeer(NetworkCommunicator peer)
        {
            Peer = peer;
        }

        public NetworkCommunicator Peer { get; private set; }

        protected override bool OnRead()
        {
            bool valid = true;
            Peer = ReadNetworkPeerReferenceFromPacket(ref valid);
            return valid;
        }

        protected override void OnWrite() => WriteNetworkPeerReferenceToPacket(Peer);
    }
}

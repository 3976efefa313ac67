/*
 * Moves small typed payloads between client and server as module events: each message is an int
 * type code plus up to five ints, one or two strings with an optional int, or one agent, synched
 * mission object or peer paired with an int. Clients send with the sendMessageToServer overloads,
 * and the server sends to a single peer with the sendMessageToClient overloads. Each overload
 * picks the message class matching its argument shape and wraps it in a begin/write/end module
 * event. HandleResponses takes a message's fields in flattened form and picks a handler from the
 * type code and the amount counts.
 */
using SwordMusketCommon.Transmission.Messages.Client;
using SwordMusketCommon.Transmission.Messages.Server;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.Transmission
{
    public static class TransmissionUtils
    {
        /// <summary>
        /// Type codes shared by both sides, so sender and receiver must use the same value for the
        /// same meaning; of these, HandleResponses dispatches only EventType_ServerHotkey and
        /// RLBPointsUpdateMessage.
        /// </summary>
        public const int EventType_ServerHotkey = 1;
        public const int RLBPointsUpdateMessage = 2; 
        public const int CommonColouredMessage = 3;
        public const int VoiceCommand = 4;
        public const int Surrender = 5;
        public const int FixBayonet = 6;
        public const int SetDamageDealt = 7;

        /// <summary>
        /// The amount counts report how many values of each kind the message carried, and they are
        /// checked before any argument is used. A type is handled only when the side (server or
        /// client) and the counts both match. For example, type 1 with amountInts 1 on the server
        /// calls ServerHotkeys.HotkeyPressed(fromPeer, int1), while type 1 with two ints matches
        /// nothing and is ignored.
        /// </summary>
        public static void HandleResponses(int type,
                                           NetworkCommunicator fromPeer,
                                           int amountInts,
                                           int amountString,
                                           int amountAgents,
                                           int amountObjects,
                                           int amountPeers,
                                           int int1, int int2, int int3, int int4, int int5,
                                           string string1, string string2,
                                           Agent agent1,
                                           SynchedMissionObject synchedMissionObject1,
                                           NetworkCommunicator networkPeer1) 
        {
            // Hotkey events are acted on only when running as the server; the client-bound points
            // message is checked separately below, so this one entry point serves both sides.
            if (GameNetwork.IsServer)
            {
                // fromPeer is the client that sent the event, and int1 is passed on as the hotkey
                // value.
                if (type == EventType_ServerHotkey && amountInts == 1) ServerHotkeys.HotkeyPressed(fromPeer, int1);
            }
            // On a client, a peer's points (one peer, one int) go to that peer's representative.
            if (GameNetwork.IsClient && type == RLBPointsUpdateMessage && amountPeers == 1 && amountInts == 1) RLB.RLBMissionRepresentative.HandleServerEventRLBPointsUpdate(networkPeer1, int1);
        }

        /// <summary>
        /// Each client overload opens a client module event, writes exactly one message, then
        /// closes the event; keep the three calls together and in this order.
        /// </summary>
        public static void sendMessageToServer(int type, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1IntToServer(type, int1));
            GameNetwork.EndModuleEventAsClient();
        }
        public static void sendMessageToServer(int type, int int1, int int2)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send2IntToServer(type, int1, int2));
            GameNetwork.EndModuleEventAsClient();
        }
        public static void sendMessageToServer(int type, int int1, int int2, int int3)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send3IntToServer(type, int1, int2, int3));
            GameNetwork.EndModuleEventAsClient();
        }
        public static void sendMessageToServer(int type, int int1, int int2, int int3, int int4)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send4IntToServer(type, int1, int2, int3, int4));
            GameNetwork.EndModuleEventAsClient();
        }
        /// <summary>
        /// Five ints is the largest int payload, which matches HandleResponses accepting int1
        /// through int5.
        /// </summary>
        public static void sendMessageToServer(int type, int int1, int int2, int int3, int int4, int int5)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send5IntToServer(type, int1, int2, int3, int4, int5));
            GameNetwork.EndModuleEventAsClient();
        }
        /// <summary>
        /// String payloads use their own message classes, so one type code can travel in different
        /// shapes; the receiver tells these apart by the counts.
        /// </summary>
        public static void sendMessageToServer(int type, string string1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1StringToServer(type, string1));
            GameNetwork.EndModuleEventAsClient();
        }

        public static void sendMessageToServer(int type, string string1, string string2)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send2StringToServer(type, string1, string2));
            GameNetwork.EndModuleEventAsClient();
        }
        public static void sendMessageToServer(int type, string string1, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1String1IntToServer(type, string1, int1));
            GameNetwork.EndModuleEventAsClient();
        }
        public static void sendMessageToServer(int type, string string1, string string2, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send2String1IntToServer(type, string1, string2, int1));
            GameNetwork.EndModuleEventAsClient();
        }
        /// <summary>
        /// Pairs an agent with an int, matching the agent1 parameter and the amountAgents count in
        /// HandleResponses.
        /// </summary>
        public static void sendMessageToServer(int type, Agent agent1, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1Agent1IntToServer(type, agent1, int1));
            GameNetwork.EndModuleEventAsClient();
        }
        /// <summary>
        /// Same pattern for a synched mission object, matching synchedMissionObject1 and
        /// amountObjects in HandleResponses.
        /// </summary>
        public static void sendMessageToServer(int type, SynchedMissionObject object1, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1SynchedMissionObject1IntToServer(type, object1, int1));
            GameNetwork.EndModuleEventAsClient();
        }
        /// <summary>
        /// networkPeer1 is part of the payload and need not be the sending client.
        /// </summary>
        public static void sendMessageToServer(int type, NetworkCommunicator networkPeer1, int int1)
        {
            GameNetwork.BeginModuleEventAsClient();
            GameNetwork.WriteMessage(new Send1NetworkPeer1IntToServer(type, networkPeer1, int1));
            GameNetwork.EndModuleEventAsClient();
        }

        /// <summary>
        /// Server overloads take the target peer first, then the type.
        /// BeginModuleEventAsServer(networkPeer) addresses only that connection, so reaching
        /// several clients means one call per peer.
        /// </summary>
        public static void sendMessageToClient(NetworkCommunicator networkPeer,int type, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1IntToClient(type, int1));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, int int1, int int2)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send2IntToClient(type, int1, int2));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, int int1, int int2, int int3)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send3IntToClient(type, int1, int2, int3));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, int int1, int int2, int int3, int int4)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send4IntToClient(type, int1, int2, int3, int4));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, int int1, int int2, int int3, int int4, int int5)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send5IntToClient(type, int1, int2, int3, int4, int5));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, string string1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1StringToClient(type, string1));
            GameNetwork.EndModuleEventAsServer();
        }

        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, string string1, string string2)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send2StringToClient(type, string1, string2));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, string string1, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1String1IntToClient(type, string1, int1));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, string string1, string string2, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send2String1IntToClient(type, string1, string2, int1));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, Agent agent1, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1Agent1IntToClient(type, agent1, int1));
            GameNetwork.EndModuleEventAsServer();
        }
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, SynchedMissionObject object1, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1SynchedMissionObject1IntToClient(type, object1, int1));
            GameNetwork.EndModuleEventAsServer();
        }
        /// <summary>
        /// Two distinct peers: networkPeer receives the message, and networkPeer1 is the peer the
        /// payload is about. This is the shape (one peer, one int) that the client-side
        /// RLBPointsUpdateMessage branch in HandleResponses requires.
        /// </summary>
        public static void sendMessageToClient(NetworkCommunicator networkPeer, int type, NetworkCommunicator networkPeer1, int int1)
        {
            GameNetwork.BeginModuleEventAsServer(networkPeer);
            GameNetwork.WriteMessage(new Send1NetworkPeer1IntToClient(type, networkPeer1, int1));
            GameNetwork.EndModuleEventAsServer();
        }
    }
}

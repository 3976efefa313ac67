/*
 * Funnels every custom network message into the single dispatcher
 * TransmissionUtils.HandleResponses by flattening each typed message into a fixed positional
 * argument list. Each handler passes the message Type, the sending peer, five counts (ints,
 * strings, agents, synched mission objects, network peers), then five int slots and five reference
 * slots, padded with zeros and nulls. AddListener registers either the client-bound or the
 * server-bound handler set depending on GameNetwork.IsClient, and RemoveListener unregisters the
 * same set, so the two calls are meant to be paired. Handlers for client-bound messages dispatch
 * without checks, while handlers for server-bound messages dispatch only for a non-null,
 * synchronized sender.
 */
using SwordMusketCommon.Transmission;
using SwordMusketCommon.Transmission.Messages.Client;
using SwordMusketCommon.Transmission.Messages.Server;
using TaleWorlds.MountAndBlade;
namespace SwordMusketServer.Transmission {
    /// <summary>
    /// Holds no fields of its own; the only state involved is the handler registration kept by
    /// GameNetwork between AddListener and RemoveListener.
    /// </summary>
    public static class TransmissionManager {
        #region Message Listeners
        /// <summary>
        /// Argument order is Type, peer, int count, string count, agent count, mission object
        /// count, peer count, Int1 to Int5, String1, String2, Agent1, SynchedMissionObject1,
        /// NetworkPeer1. For example, a Send1IntToClient carrying 7 becomes (Type, null, 1, 0, 0,
        /// 0, 0, 7, 0, 0, 0, 0, null, null, null, null, null); the count of 1 marks which slots are
        /// real, since a padded 0 looks the same as a sent 0.
        /// </summary>
        static void Handle1IntFromServer(Send1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 0, 0, 0, 0, message.Int1, 0, 0, 0, 0, null, null, null, null, null); }
        /// <summary>
        /// Same layout with an int count of 2, so both Int1 and Int2 fill the first two int slots
        /// and the remaining three stay 0.
        /// </summary>
        static void Handle2IntFromServer(Send2IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 2, 0, 0, 0, 0, message.Int1, message.Int2, 0, 0, 0, null, null, null, null, null); }
        static void Handle3IntFromServer(Send3IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 3, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, 0, 0, null, null, null, null, null); }
        static void Handle4IntFromServer(Send4IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 4, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, message.Int4, 0, null, null, null, null, null); }
        /// <summary>
        /// Five ints is the most any message carries, so every int slot is used and none is padded.
        /// </summary>
        static void Handle5IntFromServer(Send5IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 5, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, message.Int4, message.Int5, null, null, null, null, null); }
        /// <summary>
        /// String payloads go in the string count and the String1 slot, with the int count left at
        /// 0 so no int slot is read as data.
        /// </summary>
        static void Handle1StringFromServer(Send1StringToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, message.String1, null, null, null, null); }
        static void Handle2StringFromServer(Send2StringToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, message.String1, message.String2, null, null, null); }
        /// <summary>
        /// Mixed messages set two counts at once: here one int and one string, filling Int1 and
        /// String1.
        /// </summary>
        static void Handle1String1IntFromServer(Send1String1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 1, 0, 0, 0, message.Int1, 0, 0, 0, 0, message.String1, null, null, null, null); }
        /// <summary>
        /// One int and two strings: int count 1, string count 2, with String2 in the second
        /// reference slot.
        /// </summary>
        static void Handle2String1IntFromServer(Send2String1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 2, 0, 0, 0, message.Int1, 0, 0, 0, 0, message.String1, message.String2, null, null, null); }
        /// <summary>
        /// The agent is counted in the third count position and placed in the third reference slot,
        /// after the two string slots.
        /// </summary>
        static void Handle1Agent1IntFromServer(Send1Agent1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 0, 1, 0, 0, message.Int1, 0, 0, 0, 0, null, null, message.Agent1, null, null); }
        /// <summary>
        /// The synched mission object uses the fourth count position and fourth reference slot.
        /// </summary>
        static void Handle1SynchedMissionObject1IntFromServer(Send1SynchedMissionObject1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 0, 0, 1, 0, message.Int1, 0, 0, 0, 0, null, null, null, message.SynchedMissionObject1, null); }
        /// <summary>
        /// The network peer payload uses the fifth count position and the last reference slot; this
        /// is the message's content, separate from the sender argument, which stays null for
        /// messages from the server.
        /// </summary>
        static void Handle1NetworkPeer1IntFromServer(Send1NetworkPeer1IntToClient message) { TransmissionUtils.HandleResponses(message.Type, null, 1, 0, 0, 0, 1, message.Int1, 0, 0, 0, 0, null, null, null, null, message.NetworkPeer1); }
        /// <summary>
        /// Server-side handlers receive the sending peer and return a bool to the message system:
        /// true after dispatching, false when the peer is null or not yet synchronized, in which
        /// case HandleResponses is never called. The peer is passed through so HandleResponses can
        /// tell which client sent the request.
        /// </summary>
        static bool Handle1IntFromClient(NetworkCommunicator fromPeer, Send1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 0, 0, 0, 0, message.Int1, 0, 0, 0, 0, null, null, null, null, null); return true; } return false; }
        static bool Handle2IntFromClient(NetworkCommunicator fromPeer, Send2IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 2, 0, 0, 0, 0, message.Int1, message.Int2, 0, 0, 0, null, null, null, null, null); return true; } return false; }
        static bool Handle3IntFromClient(NetworkCommunicator fromPeer, Send3IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 3, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, 0, 0, null, null, null, null, null); return true; } return false; }
        static bool Handle4IntFromClient(NetworkCommunicator fromPeer, Send4IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 4, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, message.Int4, 0, null, null, null, null, null); return true; } return false; }
        static bool Handle5IntFromClient(NetworkCommunicator fromPeer, Send5IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 5, 0, 0, 0, 0, message.Int1, message.Int2, message.Int3, message.Int4, message.Int5, null, null, null, null, null); return true; } return false; }
        /// <summary>
        /// Same guard as the int handlers; only the payload layout differs, with one string and an
        /// int count of 0.
        /// </summary>
        static bool Handle1StringFromClient(NetworkCommunicator fromPeer, Send1StringToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 0, 1, 0, 0, 0, 0, 0, 0, 0, 0, message.String1, null, null, null, null); return true; } return false; }
        static bool Handle2StringFromClient(NetworkCommunicator fromPeer, Send2StringToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, message.String1, message.String2, null, null, null); return true; } return false; }
        static bool Handle1String1IntFromClient(NetworkCommunicator fromPeer, Send1String1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 1, 0, 0, 0, message.Int1, 0, 0, 0, 0, message.String1, null, null, null, null); return true; } return false; }
        static bool Handle2String1IntFromClient(NetworkCommunicator fromPeer, Send2String1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 2, 0, 0, 0, message.Int1, 0, 0, 0, 0, message.String1, message.String2, null, null, null); return true; } return false; }
        /// <summary>
        /// The Agent1 reference comes from the client and is forwarded as sent; only the sender is
        /// checked before dispatch.
        /// </summary>
        static bool Handle1Agent1IntFromClient(NetworkCommunicator fromPeer, Send1Agent1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 0, 1, 0, 0, message.Int1, 0, 0, 0, 0, null, null, message.Agent1, null, null); return true; } return false; }
        static bool Handle1SynchedMissionObject1IntFromClient(NetworkCommunicator fromPeer, Send1SynchedMissionObject1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 0, 0, 1, 0, message.Int1, 0, 0, 0, 0, null, null, null, message.SynchedMissionObject1, null); return true; } return false; }
        /// <summary>
        /// NetworkPeer1 here is a peer named inside the message, which may differ from fromPeer,
        /// the one that actually sent it.
        /// </summary>
        static bool Handle1NetworkPeer1IntFromClient(NetworkCommunicator fromPeer, Send1NetworkPeer1IntToServer message) { if (fromPeer != null && fromPeer.IsSynchronized) { TransmissionUtils.HandleResponses(message.Type, fromPeer, 1, 0, 0, 0, 1, message.Int1, 0, 0, 0, 0, null, null, null, null, message.NetworkPeer1); return true; } return false; }
        #endregion
        /// <summary>
        /// Builds a registerer in Add mode and registers one handler per message type, choosing the
        /// set by the side this process runs on. Adding a new message type means adding a handler
        /// above, a line in the matching branch here, and the same line in RemoveListener.
        /// </summary>
        public static void AddListener() {
            var networkMessageHandlerRegister = new GameNetwork.NetworkMessageHandlerRegisterer(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Add);
            // On a client only the server-to-client types are registered; the early return keeps
            // it from also registering the client-to-server handlers below.
            if (GameNetwork.IsClient) {
                networkMessageHandlerRegister.Register<Send1IntToClient>(Handle1IntFromServer);
                networkMessageHandlerRegister.Register<Send2IntToClient>(Handle2IntFromServer);
                networkMessageHandlerRegister.Register<Send3IntToClient>(Handle3IntFromServer);
                networkMessageHandlerRegister.Register<Send4IntToClient>(Handle4IntFromServer);
                networkMessageHandlerRegister.Register<Send5IntToClient>(Handle5IntFromServer);
                networkMessageHandlerRegister.Register<Send1StringToClient>(Handle1StringFromServer);
                networkMessageHandlerRegister.Register<Send2StringToClient>(Handle2StringFromServer);
                networkMessageHandlerRegister.Register<Send1String1IntToClient>(Handle1String1IntFromServer);
                networkMessageHandlerRegister.Register<Send2String1IntToClient>(Handle2String1IntFromServer);
                networkMessageHandlerRegister.Register<Send1Agent1IntToClient>(Handle1Agent1IntFromServer);
                networkMessageHandlerRegister.Register<Send1SynchedMissionObject1IntToClient>(Handle1SynchedMissionObject1IntFromServer);
                networkMessageHandlerRegister.Register<Send1NetworkPeer1IntToClient>(Handle1NetworkPeer1IntFromServer);
                return;
            }
            // Reached only when GameNetwork.IsClient is false, so this branch registers the
            // handlers for messages that clients send to the server.
            networkMessageHandlerRegister.Register<Send1IntToServer>(Handle1IntFromClient);
            networkMessageHandlerRegister.Register<Send2IntToServer>(Handle2IntFromClient);
            networkMessageHandlerRegister.Register<Send3IntToServer>(Handle3IntFromClient);
            networkMessageHandlerRegister.Register<Send4IntToServer>(Handle4IntFromClient);
            networkMessageHandlerRegister.Register<Send5IntToServer>(Handle5IntFromClient);
            networkMessageHandlerRegister.Register<Send1StringToServer>(Handle1StringFromClient);
            networkMessageHandlerRegister.Register<Send2StringToServer>(Handle2StringFromClient);
            networkMessageHandlerRegister.Register<Send1String1IntToServer>(Handle1String1IntFromClient);
            networkMessageHandlerRegister.Register<Send2String1IntToServer>(Handle2String1IntFromClient);
            networkMessageHandlerRegister.Register<Send1Agent1IntToServer>(Handle1Agent1IntFromClient);
            networkMessageHandlerRegister.Register<Send1SynchedMissionObject1IntToServer>(Handle1SynchedMissionObject1IntFromClient);
            networkMessageHandlerRegister.Register<Send1NetworkPeer1IntToServer>(Handle1NetworkPeer1IntFromClient);
        }
        /// <summary>
        /// Mirrors AddListener with a registerer in Remove mode, passing the same method groups so
        /// each removal matches a delegate that was added. The branch is chosen from
        /// GameNetwork.IsClient at call time, so it must be called while that flag still has the
        /// value it had in AddListener.
        /// </summary>
        public static void RemoveListener() {
            var networkMessageHandlerRegister = new GameNetwork.NetworkMessageHandlerRegisterer(GameNetwork.NetworkMessageHandlerRegisterer.RegisterMode.Remove);
            // Client branch removes exactly the twelve server-to-client registrations made by the
            // client branch of AddListener.
            if (GameNetwork.IsClient) {
                networkMessageHandlerRegister.Register<Send1IntToClient>(Handle1IntFromServer);
                networkMessageHandlerRegister.Register<Send2IntToClient>(Handle2IntFromServer);
                networkMessageHandlerRegister.Register<Send3IntToClient>(Handle3IntFromServer);
                networkMessageHandlerRegister.Register<Send4IntToClient>(Handle4IntFromServer);
                networkMessageHandlerRegister.Register<Send5IntToClient>(Handle5IntFromServer);
                networkMessageHandlerRegister.Register<Send1StringToClient>(Handle1StringFromServer);
                networkMessageHandlerRegister.Register<Send2StringToClient>(Handle2StringFromServer);
                networkMessageHandlerRegister.Register<Send1String1IntToClient>(Handle1String1IntFromServer);
                networkMessageHandlerRegister.Register<Send2String1IntToClient>(Handle2String1IntFromServer);
                networkMessageHandlerRegister.Register<Send1Agent1IntToClient>(Handle1Agent1IntFromServer);
                networkMessageHandlerRegister.Register<Send1SynchedMissionObject1IntToClient>(Handle1SynchedMissionObject1IntFromServer);
                networkMessageHandlerRegister.Register<Send1NetworkPeer1IntToClient>(Handle1NetworkPeer1IntFromServer);
                return;
            }
            // Server branch removes the twelve client-to-server registrations; the list must stay
            // in step with the one in AddListener, or a handler would be left registered.
            networkMessageHandlerRegister.Register<Send1IntToServer>(Handle1IntFromClient);
            networkMessageHandlerRegister.Register<Send2IntToServer>(Handle2IntFromClient);
            networkMessageHandlerRegister.Register<Send3IntToServer>(Handle3IntFromClient);
            networkMessageHandlerRegister.Register<Send4IntToServer>(Handle4IntFromClient);
            networkMessageHandlerRegister.Register<Send5IntToServer>(Handle5IntFromClient);
            networkMessageHandlerRegister.Register<Send1StringToServer>(Handle1StringFromClient);
            networkMessageHandlerRegister.Register<Send2StringToServer>(Handle2StringFromClient);
            networkMessageHandlerRegister.Register<Send1String1IntToServer>(Handle1String1IntFromClient);
            networkMessageHandlerRegister.Register<Send2String1IntToServer>(Handle2String1IntFromClient);
            networkMessageHandlerRegister.Register<Send1Agent1IntToServer>(Handle1Agent1IntFromClient);
            networkMessageHandlerRegister.Register<Send1SynchedMissionObject1IntToServer>(Handle1SynchedMissionObject1IntFromClient);
            networkMessageHandlerRegister.Register<Send1NetworkPeer1IntToServer>(Handle1NetworkPeer1IntFromClient);
        }
    }
}

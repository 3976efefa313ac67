/*
 * Server-side helpers that push custom messages to clients through
 * TransmissionUtils.sendMessageToClient: chat lines, hotkey registrations, voice commands,
 * surrender and bayonet events, and per-player damage totals. Each send is guarded by the
 * receiving peer's IsSynchronized flag, so peers still loading get nothing. The broadcast helpers
 * loop over GameNetwork.NetworkPeers, and the agent-based ones return early for a null or inactive
 * agent. The damage helpers pair with CommonBehaviour: SendDamageDealtToAll pushes one player's
 * new total to everyone, and SetAllDamageDealt sends all existing totals to one newly synchronized
 * peer.
 */
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    public static class CommonMethods
    {
        public static void SendChatMessageToEveryone(string message, string colourHex)
        {
            foreach (NetworkCommunicator networkPeer in GameNetwork.NetworkPeers)
            {
                // SendChatMessageToPeer repeats this check, which is what guards callers that use
                // it directly.
                if (networkPeer.IsSynchronized)
                {
                    SendChatMessageToPeer(networkPeer, message, colourHex);
                }
            }
        }

        public static void SendChatMessageToPeer(NetworkCommunicator networkCommunicator, string message,
            string colourHex)
        {
            if (networkCommunicator.IsSynchronized)
            {
                // The type passed after the peer selects the message kind on the client.
                Transmission.TransmissionUtils.sendMessageToClient(networkCommunicator, Transmission.TransmissionUtils.CommonColouredMessage, message, colourHex);
            }
        }

        public static void RegisterKeyOnClient(NetworkCommunicator networkCommunicator, int key)
        {
            if (networkCommunicator.IsSynchronized)
            {
                Transmission.TransmissionUtils.sendMessageToClient(networkCommunicator, Transmission.TransmissionUtils.EventType_ServerHotkey, key);
            }
        }

        public static void SendVoiceCommandToAll(Agent agent)
        {
            if (agent == null)
                return;
            if (!agent.IsActive())
                return;

            // A result of -1 means no message is sent to anyone; any other value, such as 3, goes
            // with the agent to every synchronized peer.
            var sound = SwordMusketCommon.Warcry.ReturnRandomSoundCount(agent);

            if (sound != -1)
            {
                foreach (var peer in GameNetwork.NetworkPeers)
                {
                    if (peer.IsSynchronized)
                    {
                        Transmission.TransmissionUtils.sendMessageToClient(peer, Transmission.TransmissionUtils.VoiceCommand, agent, sound);
                    }
                }
            }
        }

        public static void AgentSurrender(Agent agent)
        {
            if (agent == null)
                return;
            if (!agent.IsActive())
                return;

            // The surrendering agent's own player is included, since every synchronized peer
            // receives the message.
            foreach (var peer in GameNetwork.NetworkPeers)
            {
                if (peer.IsSynchronized)
                {
                    Transmission.TransmissionUtils.sendMessageToClient(peer, Transmission.TransmissionUtils.Surrender, agent, 1);
                }
            }
        }

        public static void AgentBayonetAnim(Agent agent, int index)
        {
            if (agent == null)
                return;
            if (!agent.IsActive())
                return;

            foreach (var peer in GameNetwork.NetworkPeers)
            {
                if (peer.IsSynchronized)
                {
                    // The index is passed through unchanged to every synchronized peer.
                    Transmission.TransmissionUtils.sendMessageToClient(peer, Transmission.TransmissionUtils.FixBayonet, agent, index);
                }
            }
        }

        public static void SendDamageDealtToAll(NetworkCommunicator networkPeer, int damage)
        {
            // If the peer whose total changed is not synchronized, no one is told, even peers that
            // are synchronized.
            if (networkPeer.IsSynchronized)
            {
                foreach (NetworkCommunicator communicator in GameNetwork.NetworkPeers)
                {
                    if (communicator.IsSynchronized)
                        Transmission.TransmissionUtils.sendMessageToClient(communicator, Transmission.TransmissionUtils.SetDamageDealt, networkPeer, damage);
                }
            }
        }

        public static void SetAllDamageDealt(NetworkCommunicator networkPeer)
        {
            if (networkPeer.IsSynchronized)
            {
                foreach (NetworkCommunicator communicator in GameNetwork.NetworkPeers)
                {
                    if (communicator.IsSynchronized)
                    {
                        // Each synchronized peer must carry a MissionPeer and a
                        // CommonPeerComponent here. Example: totals of 0, 50 and 200 send the new
                        // peer two messages.
                        var damage = communicator.GetComponent<TaleWorlds.MountAndBlade.MissionPeer>()
                            .GetComponent<CommonPeerComponent>().damageDealt;
                        if (damage > 0)
                            Transmission.TransmissionUtils.sendMessageToClient(networkPeer, Transmission.TransmissionUtils.SetDamageDealt, communicator, damage);
                    }
                }
            }
        }
    }
}

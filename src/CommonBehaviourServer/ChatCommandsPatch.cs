/*
 * Hooks the server's chat send method so each incoming message, with its sender, first goes to
 * RLB.callChatcommand.
 */
using HarmonyLib;
using SwordMusketServer.RLB;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    [HarmonyPatch(typeof(ChatBox), "ServerPrepareAndSendMessage")]
    internal class ChatCommandsPatch
    {
        public static bool Prefix(ChatBox __instance, NetworkCommunicator fromPeer, bool toTeamOnly, string message,
            System.Collections.Generic.List<TaleWorlds.Core.VirtualPlayer> receiverList)
        {
            // Harmony runs the original send only when this returns true, so a false result keeps
            // the message from going out.
            return RLB.RLB.callChatcommand(fromPeer, message);
        }
    }
}

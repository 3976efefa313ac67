/*
 * Declares what an admin command exposes: its keyword, the Role from CanUse, an Execute taking the
 * calling peer and argument strings, and a description.
 */
using SwordMusketServer.Admin.Permissions;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.Admin
{
    public enum CommandLogType
    {
        None, Broadcast, BroadcastToAdmins, BroadcastToAdminsAndTarget, Player, Both
    }
    public interface ICommand
    {
        string Command();
        Role CanUse();
        CommandFeedback Execute(NetworkCommunicator networkPeer, string[] args);
        string Description();
    }
}

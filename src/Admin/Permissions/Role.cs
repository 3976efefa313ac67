/*
 * Two permission levels, Player and Admin, returned by ICommand.CanUse.
 */
namespace SwordMusketServer.Admin.Permissions
{
    public enum Role
    {
        Player, Admin
    }
}

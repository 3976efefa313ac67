namespace SwordMusketServer.Admin
{
    /// <summary>
    /// What an admin command answers to its caller.
    /// </summary>
    public class CommandFeedback
    {
    }
}

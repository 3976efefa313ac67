namespace SwordMusketServer;

public static class SMServerConstants {
	/// <summary>
	/// The module's id, as SubModule.xml names it.
	/// </summary>
	public const string ModuleName = "SwordMusketServer";
}

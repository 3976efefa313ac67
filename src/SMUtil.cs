namespace SwordMusketServer;

using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;

public static class SMUtil {
	/// <summary>
	/// The module's folder, ending in a slash.
	/// </summary>
	public static string GetPluginDirNoData() {
		return ModuleHelper.GetModuleFullPath(SMServerConstants.ModuleName);
	}

	public static string GetPluginDir() {
		return GetPluginDirNoData() + "ModuleData";
	}

	/// <summary>
	/// Writes the line to the server log; with broadcast, every synchronized player also gets it
	/// in chat, in the same colour.
	/// </summary>
	public static void Log(string message, int logLevel, bool broadcast, Debug.DebugColor color) {
		Debug.Print(message, logLevel, color);
		if (broadcast) {
			CommonMethods.SendChatMessageToEveryone(message, color switch {
				Debug.DebugColor.Red => "#FF0000FF",
				Debug.DebugColor.Green => "#00FF00FF",
				Debug.DebugColor.Yellow => "#FFFF00FF",
				_ => "#FFFFFFFF"
			});
		}
	}
}

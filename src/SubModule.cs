namespace SwordMusketServer;

using HarmonyLib;
using SwordMusketServer.BattleNoFlags;
using SwordMusketServer.CommonBehaviourServer;
using SwordMusketServer.Nicknames;
using SwordMusketServer.RLB;
using SwordMusketServer.Transmission;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

/// <summary>
/// The module's start: the server creates it from SubModule.xml and calls it when the module
/// loads and when the multiplayer game starts and ends.
/// </summary>
public class SubModule : MBSubModuleBase {
	/// <summary>
	/// Reads the settings and the bayonet list, applies the patches and registers the game modes.
	/// </summary>
	protected override void OnSubModuleLoad() {
		base.OnSubModuleLoad();
		Config.Load().Wait();
		SMUtil.Log("Config loaded from " + Config.GetConfigPath(), 0, false, Debug.DebugColor.Green);
		FixBayonet.readXML();
		SMUtil.Log("Bayonet list read: " + FixBayonet.fixBayonetList.Count + " weapons", 0, false, Debug.DebugColor.Green);

		Harmony harmony = new Harmony(SMServerConstants.ModuleName);
		harmony.PatchAll();
		// This prefix has no attribute, so it is applied by hand.
		harmony.Patch(AccessTools.Method(typeof(GameNetwork), nameof(GameNetwork.AddNewPlayerOnServer)),
			prefix: new HarmonyMethod(typeof(PatchAddNewPlayerOnServer), nameof(PatchAddNewPlayerOnServer.Prefix)));

		TaleWorlds.MountAndBlade.Module.CurrentModule.AddMultiplayerGameMode(new GfMode("GfMode"));
		TaleWorlds.MountAndBlade.Module.CurrentModule.AddMultiplayerGameMode(new MissionMultiplayerRLBMode("RLB"));
	}

	/// <summary>
	/// The listeners are registered once the process knows whether it is a client.
	/// </summary>
	public override void OnMultiplayerGameStart(Game game, object starterObject) {
		base.OnMultiplayerGameStart(game, starterObject);
		((IGameStarter) starterObject).AddModel(new CommonAgentApplyDamageModel());
		TransmissionManager.AddListener();
	}

	public override void OnGameEnd(Game game) {
		base.OnGameEnd(game);
		TransmissionManager.RemoveListener();
	}
}

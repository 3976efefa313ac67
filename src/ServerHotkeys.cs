namespace SwordMusketServer;

using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.MountAndBlade;

/// <summary>
/// The keys that the server registers on every client, and what the server does when a client
/// sends one back.
/// </summary>
public static class ServerHotkeys {
	public const int VoiceCommand = 1;
	public const int Surrender = 2;
	public const int Bayonet = 3;

	public static readonly int[] Hotkeys = { VoiceCommand, Surrender, Bayonet };

	/// <summary>
	/// Acts for the peer's agent; a peer without one gets nothing. The voice and surrender keys
	/// wait for their cooldown on the agent.
	/// </summary>
	public static void HotkeyPressed(NetworkCommunicator peer, int key) {
		Agent agent = peer?.ControlledAgent;
		if (agent == null) {
			return;
		}
		CommonAgentComponent component = agent.GetComponent<CommonAgentComponent>();
		if (key == VoiceCommand && component.VoiceTimer.Check(Mission.Current.CurrentTime)) {
			CommonMethods.SendVoiceCommandToAll(agent);
		}
		else if (key == Surrender && component.SurrenderTimer.Check(Mission.Current.CurrentTime)) {
			CommonMethods.AgentSurrender(agent);
		}
		else if (key == Bayonet) {
			FixBayonet.Fix(peer);
		}
	}
}

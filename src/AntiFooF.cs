namespace SwordMusketServer;

using SwordMusketServer.CommonBehaviourServer;
using Newtonsoft.Json;
using TaleWorlds.Library;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;

/// <summary>
/// Cancels the effect of missile hits from agents whose CommonAgentComponent.RangedDamage is false,
/// which is reported to players as shooting out of formation.
/// </summary>
public static class AntiFooF {

	public static void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position,
	                                       Vec3 velocity,
	                                       Mat3 orientation, bool hasRigidBody, int forcedMissileIndex) {}
	
	/// <summary>
	/// The hit is not blocked. The victim's health is raised afterwards by the damage the hit
	/// inflicted.
	/// </summary>
	public static void OnMissileHit(Agent attacker, Agent victim, bool isCanceled, AttackCollisionData collisionData) {

		if (!Config.Get().AntiFooF) {
			return;
		}

		if (attacker == null) {
			return;
		}
		
		if (victim == null) {
			return;
		}

		
		// Both attacker and victim need a MissionPeer here, so only player-controlled agents are
		// expected.
		if (!attacker.GetComponent<CommonAgentComponent>().RangedDamage) {
			CommonMethods.SendChatMessageToPeer(attacker.MissionPeer.GetNetworkPeer(), "You shot out of formation and your hit was reversed", "#FF0000FF");
			CommonMethods.SendChatMessageToPeer(victim.MissionPeer.GetNetworkPeer(), "You were shot out of formation and got healed again", "#00FF00FF");
			victim.Health += collisionData.InflictedDamage;
		}
	}
}

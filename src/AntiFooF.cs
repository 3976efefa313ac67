/*
 * Cancels the damage of missile hits whose shooter lacked enough nearby teammates when firing, if
 * Config.AntiFooF is on. OnAgentShootMissile judges each shot and stores the verdict in the
 * shooter's CommonAgentComponent.RangedDamage. OnMissileHit later reads that flag, so a hit is
 * judged by the attacker's most recent shot. When the flag is false, it gives the damage back to
 * the victim and tells both players.
 */
namespace SwordMusketServer;

using SwordMusketServer.CommonBehaviourServer;
using Newtonsoft.Json;
using TaleWorlds.Library;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;

public static class AntiFooF {

	/// <summary>
	/// The shooter is in formation with at least RLBAllyCount allies within RLBAllyRange, measured
	/// as RLB.IsAllowedToSpawn measures allies; only then does the shot's hit count.
	/// </summary>
	public static void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position,
	                                       Vec3 velocity,
	                                       Mat3 orientation, bool hasRigidBody, int forcedMissileIndex) {
		if (!Config.Get().AntiFooF) {
			return;
		}
		int nearbyAllies = 0;
		// The search radius is RLBAllyRange * 100. An ally counts only when its squared distance
		// is below that same value, so with the default range of 10 both limits are 1000.
		AgentProximityMap.ProximityMapSearchStruct search = AgentProximityMap.BeginSearch(Mission.Current, shooterAgent.Position.AsVec2, Config.Get().RLBAllyRange * 100f, false);
		while (search.LastFoundAgent != null) {
			if (search.LastFoundAgent != shooterAgent && search.LastFoundAgent.Team == shooterAgent.Team
			    && search.LastFoundAgent.Position.DistanceSquared(shooterAgent.Position) < Config.Get().RLBAllyRange * 100) {
				nearbyAllies++;
			}
			AgentProximityMap.FindNext(Mission.Current, ref search);
		}
		// With the default RLBAllyCount of 5, four counted allies leave the flag false and five
		// set it true.
		shooterAgent.GetComponent<CommonAgentComponent>().RangedDamage = nearbyAllies >= Config.Get().RLBAllyCount;
	}
	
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

		
		// Only an agent with a MissionPeer is told; AI agents have none.
		if (!attacker.GetComponent<CommonAgentComponent>().RangedDamage) {
			if (attacker.MissionPeer != null) {
				CommonMethods.SendChatMessageToPeer(attacker.MissionPeer.GetNetworkPeer(), "You shot out of formation and your hit was reversed", "#FF0000FF");
			}
			if (victim.MissionPeer != null) {
				CommonMethods.SendChatMessageToPeer(victim.MissionPeer.GetNetworkPeer(), "You were shot out of formation and got healed again", "#00FF00FF");
			}
			victim.Health += collisionData.InflictedDamage;
		}
	}
}

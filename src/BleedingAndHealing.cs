/*
 * Adds two optional combat effects, both driven by Config: wounds that drain health over time, and
 * bandage hits that heal and stop bleeding. IsHit takes a hit's victim, attacker, weapon and
 * damage, and returns the damage to apply. Along the way it marks the victim's
 * CommonAgentComponent as bleeding or records healing there. BleedingTick reads those same
 * per-agent fields every four seconds to drain bleeding agents and kill any that run out of
 * health.
 */
namespace SwordMusketServer;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

public static class BleedingAndHealing
{
    /// <summary>
    /// Built anew on the first tick of each mission, from that mission's time. Fires every 4
    /// seconds.
    /// </summary>
    private static Timer _bleedingCheckTimer;
    /// <summary>
    /// Mission the timer was built for. A mission change rebuilds the timer, so it counts from the
    /// new mission's clock.
    /// </summary>
    private static Mission _bleedingCheckMission;
    public static void BleedingTick() {
	    
	    if (!Config.Get().Bleeding) { return; }
	    
	    if (_bleedingCheckMission != Mission.Current)
	    {
		    _bleedingCheckMission = Mission.Current;
		    _bleedingCheckTimer = new Timer(Mission.Current.CurrentTime, 4.0f);
	    }
	    
	    if (_bleedingCheckTimer.Check(Mission.Current.CurrentTime))
	    {
		    foreach (Agent agent in Mission.Current.AllAgents)
		    {
			    if (agent != null && agent.IsActive())
			    {
				    CommonAgentComponent behavior = agent.GetComponent<CommonAgentComponent>();
				    
				    if (behavior.isBleeding)
				    {
					    // Kill credit goes to the peer of the agent that started the bleeding. If
					    // that agent has no peer, the bleeding agent's own peer is used, and that
					    // peer's current controlled agent, when present, becomes the killer.
					    MissionPeer attacker = behavior.bleedingAttacker.MissionPeer;
					    
					    if (attacker == null) {
						    attacker = agent.MissionPeer;
					    }

					    
					    Agent attackerAgent = agent;
					    if (attacker != null && attacker.ControlledAgent != null) {
						    attackerAgent = attacker.ControlledAgent;
					    }
					    
					    // Each check removes 5 health. An agent at 12 drops to 7, then 2, then
					    // dies on the third check because 2 - 5 is at or below zero.
					    float health = agent.Health;
					    health -= 5f;
					    if (health <= 0.0f) {
						    agent.Die(new Blow(attackerAgent.Index), Agent.KillInfo.Backstabbed);
					    }
					    else {
						    agent.Health = health;
					    }
				    }
			    }
		    }
	    }
    }
    
    public static int IsHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, int damage)
    {
	    
	    if (!Config.Get().Bleeding && !Config.Get().Healing) { return damage; }

	    if (affectorWeapon.IsEmpty || affectorWeapon.Item == null)
	    {
		    return damage;
	    }
	    
	    string weaponName = affectorWeapon.Item.Name.ToString();
	    CommonAgentComponent behavior = affectedAgent.GetComponent<CommonAgentComponent>();
	    
	    if (weaponName == "Bandage") {
		    
		    if (Config.Get().Healing) {
			    
			    // The incoming damage is added to health first, and the heal room below is
			    // measured after that addition.
			    affectedAgent.Health += damage;

			    if (behavior.healed < Config.Get().MaxHealing) {

				    float health = affectedAgent.Health;
				    float maxhealth = affectedAgent.HealthLimit;
				    
				    // The heal is the smallest of the remaining MaxHealing allowance, the gap to
				    // HealthLimit, and 20, and never below zero. For example, with MaxHealing 50,
				    // 40 already healed and 70 of 100 health, the heal is 10.
				    float max = Config.Get().MaxHealing - behavior.healed;
				    max = Math.Min(max, maxhealth - health);
				    max = Math.Max(max, 0);
				    max = Math.Min(max, 20);

				    if (max > 0) {
					    affectedAgent.Health = affectedAgent.Health + max;
					    behavior.healed += max;
					    if (affectedAgent.MissionPeer != null && affectedAgent.MissionPeer.GetNetworkPeer() != null) {
						    CommonMethods.SendChatMessageToPeer(affectedAgent.MissionPeer.GetNetworkPeer(), $"{affectorAgent.Name} healed you up by {max.ToString()} hitpoints.", "#90EE90FF");
					    }
					    if (affectorAgent.MissionPeer != null && affectorAgent.MissionPeer.GetNetworkPeer() != null) {
						    CommonMethods.SendChatMessageToPeer(affectorAgent.MissionPeer.GetNetworkPeer(), $"You healed {affectedAgent.Name} up by {max.ToString()} hitpoints.", "#90EE90FF");
					    }
				    }
				    else {
					    if (affectorAgent.MissionPeer != null && affectorAgent.MissionPeer.GetNetworkPeer() != null) {
						    CommonMethods.SendChatMessageToPeer(affectorAgent.MissionPeer.GetNetworkPeer(), $"{affectedAgent.Name} is already fully healed.", "#FFCCCBFF");
					    }
				    }
			    }

			    else {
				    // Reached once the agent's healed total meets MaxHealing. With the default
				    // MaxHealing of 0, every bandage hit lands here.
				    if (affectorAgent.MissionPeer != null && affectorAgent.MissionPeer.GetNetworkPeer() != null) {
					    CommonMethods.SendChatMessageToPeer(affectorAgent.MissionPeer.GetNetworkPeer(), $"{affectedAgent.Name} cannot be healed further.", "#FFCCCBFF");
				    }
			    }
		    }
		    
		    // A bandage closes the wound even when Healing is off, and every bandage hit returns
		    // zero damage.
		    if (Config.Get().Bleeding && behavior.isBleeding) {
			    
			    behavior.isBleeding = false;
			    if (affectedAgent.MissionPeer != null && affectedAgent.MissionPeer.GetNetworkPeer() != null) {
				    CommonMethods.SendChatMessageToPeer(affectedAgent.MissionPeer.GetNetworkPeer(), $"{affectorAgent.Name} closed your wound.", "#90EE90FF");
			    }
		    }

		    return 0;
	    }

	    // Only damage above 20 starts bleeding. While the agent already bleeds, a later hit does
	    // not replace the recorded attacker.
	    if (Config.Get().Bleeding && damage > 20 && !behavior.isBleeding) {
		    behavior.isBleeding = true;
		    behavior.bleedingAttacker = affectorAgent;
		    if (affectedAgent.MissionPeer != null && affectedAgent.MissionPeer.GetNetworkPeer() != null) {
			    CommonMethods.SendChatMessageToPeer(affectedAgent.MissionPeer.GetNetworkPeer(), $"You start to bleed.", "#FFCCCBFF");
		    }
	    }
	    
	    return damage;
    }

 }

/*
 * Runs multiplayer spawning in two stages. On each spawn-timer tick, SpawnAgents builds agent
 * visuals for peers who have no agent and can afford their class. Once a second, OnTick advances
 * RLB's flag logic and turns ready visuals into real agents, but only when RLB.IsAllowedToSpawn
 * returns non-zero. After a spawn, the class cost is taken from the peer's gold and the visuals
 * flag is cleared, so SpawnAgents can pick the peer up again once it has no agent. Initialize must
 * run before OnTick because it creates the flag timer, and Clear removes the event subscription
 * that Initialize adds.
 */
using System.Linq;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using NetworkMessages.FromServer;
using static TaleWorlds.MountAndBlade.MultiplayerClassDivisions;
using static TaleWorlds.MountAndBlade.MPPerkObject;
namespace SwordMusketServer.RLB
{
    public class RLBSpawningBehavior : SpawningBehaviorBase
    {
        /// <summary>
        /// Repeating one-second timer created in Initialize; it paces both RLB.FlagTick and the
        /// conversion of visuals into agents in OnTick.
        /// </summary>
        protected Timer _flagCheckTimer;

        public RLBSpawningBehavior()
        {
            IsSpawningEnabled = true;
        }

		public override void Initialize(SpawnComponent spawnComponent)
		{
			base.Initialize(spawnComponent);
			// The handler charges the peer for its class; Clear detaches it, so the two calls must
			// stay paired.
			base.OnAllAgentsFromPeerSpawnedFromVisuals += OnAllAgentsFromPeerSpawnedFromVisuals;
            _flagCheckTimer = new Timer(Mission.Current.CurrentTime, 1f, true);
		}

		public override void Clear()
		{
			base.Clear();
			base.OnAllAgentsFromPeerSpawnedFromVisuals -= OnAllAgentsFromPeerSpawnedFromVisuals;
		}
		public void OnPeerSpawnedFromVisuals2(MissionPeer peer)
		{

		}

        public override void OnTick(float dt)
        {
            // Visuals are built at the base spawn-timer rate, independent of the one-second flag
            // timer below.
            if (IsSpawningEnabled && _spawnCheckTimer.Check(base.Mission.CurrentTime))
            {
                SpawnAgents();
            }
            if (_flagCheckTimer.Check(Mission.CurrentTime))
			{
                RLB.FlagTick();
                foreach (NetworkCommunicator networkPeer in GameNetwork.NetworkPeers)
                {
                    if (networkPeer.IsSynchronized)
                    {
                        MissionPeer component = networkPeer.GetComponent<MissionPeer>();
                        // A peer qualifies only with no live agent, visuals already built,
                        // equipment no longer editable and its own respawn timer elapsed.
                        if (component != null && component.ControlledAgent == null && component.HasSpawnedAgentVisuals && !CanUpdateSpawnEquipment(component) && component.SpawnTimer.Check(Mission.CurrentTime))
                        {
                            // A zero result leaves the visuals in place, so the peer is checked
                            // again on the next one-second tick; the non-zero value is passed on
                            // to RLB.OnSpawn.
                            int withFlag = RLB.IsAllowedToSpawn(component);
                            if (withFlag != 0)
							{
                                MultiplayerClassDivisions.MPHeroClass mPHeroClassForPeer = MultiplayerClassDivisions.GetMPHeroClassForPeer(component);
                                MPOnSpawnPerkHandler onSpawnPerkHandler = GetOnSpawnPerkHandler(component);
                                GameNetwork.BeginBroadcastModuleEvent();
                                // Only the spawning peer's team receives the perk sync for its
                                // selected troop.
                                GameNetwork.WriteMessage(new SyncPerksForCurrentlySelectedTroop(networkPeer, component.Perks[component.SelectedTroopIndex]));
                                GameNetwork.EndBroadcastModuleEvent(GameNetwork.EventBroadcastFlags.ExcludeOtherTeamPlayers, networkPeer);
                                int agentCount = 0;
                                bool spawnsTwoAgents = false;
                                // spawnsTwoAgents is always false, so agentCount is 1. The loop
                                // runs once with i = 0, which makes isFemale true and uses the
                                // peer's own gender.
                                agentCount += (spawnsTwoAgents ? 2 : 1);
                                onSpawnPerkHandler?.GetAlternativeEquipments(false);
                                for (int i = 0; i < agentCount; i++)
                                {
                                    bool isFemale = i == 0;
                                    BasicCharacterObject troop = mPHeroClassForPeer.HeroCharacter;
                                    // Opposing-team modes give attackers the culture's primary
                                    // colors and defenders the alternative ones. Modes without
                                    // opposing teams always use the primary set. The same rule
                                    // picks the three colors below.
                                    uint color = !GameMode.IsGameModeUsingOpposingTeams || component.Team == Mission.AttackerTeam ? component.Culture.Color : component.Culture.ClothAlternativeColor;
                                    uint color2 = !GameMode.IsGameModeUsingOpposingTeams || component.Team == Mission.AttackerTeam ? component.Culture.Color2 : component.Culture.ClothAlternativeColor2;
                                    uint backgroundColor = !GameMode.IsGameModeUsingOpposingTeams || component.Team == Mission.AttackerTeam ? component.Culture.BackgroundColor1 : component.Culture.BackgroundColor2;
                                    uint foregroundColor = !GameMode.IsGameModeUsingOpposingTeams || component.Team == Mission.AttackerTeam ? component.Culture.ForegroundColor1 : component.Culture.ForegroundColor2;
                                    Banner banner = new Banner(component.Peer.BannerCode, backgroundColor, foregroundColor);
                                    AgentBuildData agentBuildData = new AgentBuildData(troop).VisualsIndex(i).Team(component.Team).TroopOrigin(new BasicBattleAgentOrigin(troop)).Formation(component.ControlledFormation).IsFemale(isFemale ? component.Peer.IsFemale : troop.IsFemale)
                                        .ClothingColor1(color).ClothingColor2(color2)
                                        .Banner(banner);
                                    agentBuildData.MissionPeer(component);
                                    // The troop's equipment is cloned before perk replacements are
                                    // written into it, so the shared template is not changed.
                                    Equipment equipment = troop.Equipment.Clone();
                                    IEnumerable<(EquipmentIndex, EquipmentElement)> alternativeEquipments = onSpawnPerkHandler?.GetAlternativeEquipments(true);
                                    if (alternativeEquipments != null)
                                    {
                                        foreach (var item in alternativeEquipments)
                                        {
                                            equipment[item.Item1] = item.Item2;
                                        }
                                    }
                                    agentBuildData.Equipment(equipment);
                                    // Cosmetics are added to the same equipment object that was
                                    // already passed to the build data.
                                    GameMode.AddCosmeticItemsToEquipment(equipment, GameMode.GetUsedCosmeticsFromPeer(component, troop));
                                    agentBuildData.BodyProperties(GetBodyProperties(component, component.Culture));
                                    // The age is truncated from the generated body properties, for
                                    // example 27.8 becomes 27.
                                    agentBuildData.Age((int)agentBuildData.AgentBodyProperties.Age);
                                    if (component.ControlledFormation != null && component.ControlledFormation.Banner == null)
                                    {
                                        // A controlled formation without a banner takes this
                                        // agent's banner; one that already has a banner keeps it.
                                        component.ControlledFormation.Banner = banner;
                                    }
                                    // The frame search takes into account whether the equipment
                                    // has a horse and whether this is the peer's first spawn of
                                    // the round.
                                    MatrixFrame spawnFrame = SpawnComponent.GetSpawnFrame(component.Team, equipment[EquipmentIndex.Horse].Item != null, component.SpawnCountThisRound == 0);
                                    // An identity frame means no spawn point was found. Only an
                                    // assertion is raised, and the agent still spawns with
                                    // whatever initial position the build data already holds.
                                    if (spawnFrame.IsIdentity)
                                    { 
                                        Debug.FailedAssert("Spawn frame could not be found.", "C:\\Develop\\MB3\\Source\\Bannerlord\\TaleWorlds.MountAndBlade\\Missions\\Multiplayer\\SpawnBehaviors\\SpawningBehaviors\\SpawningBehaviorBase.cs", "OnTick", 182);
                                    }
                                    else
                                    {
                                        // Position and facing are written only when they differ
                                        // from what the build data already carries.
                                        if (spawnFrame.origin != agentBuildData.AgentInitialPosition || !(spawnFrame.rotation.f.AsVec2.Normalized() == agentBuildData.AgentInitialDirection))
                                        {
                                            agentBuildData.InitialPosition(in spawnFrame.origin);
                                            agentBuildData.InitialDirection(spawnFrame.rotation.f.AsVec2.Normalized());
                                        }
                                    }
                                    Agent agent = Mission.SpawnAgent(agentBuildData);
                                    agent.AddComponent(new MPPerksAgentComponent(agent));
                                    Agent mountAgent = agent.MountAgent;
                                    mountAgent?.UpdateAgentProperties();
                                    // Perks raise the health limit before health is filled, for
                                    // example a limit of 100 plus a bonus of 20 gives an agent at
                                    // 120 of 120.
                                    float hitpointBonus = onSpawnPerkHandler?.GetHitpoints(isFemale) ?? 0f;
                                    agent.HealthLimit += hitpointBonus;
                                    agent.Health = agent.HealthLimit;
                                    agent.WieldInitialWeapons(Agent.WeaponWieldActionType.InstantAfterPickUp);
                                    // When RLB reports a non-normal spawn, the mount is teleported
                                    // if there is one, otherwise the agent itself, to the position
                                    // RLB supplies.
                                    if (!RLB.SpawnsNormal(component))
									{
                                        if (mountAgent == null)
                                            agent.TeleportToPosition(RLB.ReturnSpawnPosition(component));
                                        else
                                            mountAgent.TeleportToPosition(RLB.ReturnSpawnPosition(component));
                                    }
                                    OnPeerSpawnedFromVisuals2(component);
                                    RLB.OnSpawn(component, withFlag);
                                }
                                // This counter feeds the first-spawn argument of GetSpawnFrame on
                                // later spawns in the round.
                                component.SpawnCountThisRound++;
                                OnAllAgentsFromPeerSpawnedFromVisuals(component);
                                if (GameNetwork.IsServerOrRecorder)
                                {
                                    GameNetwork.BeginBroadcastModuleEvent();
                                    // Clients drop the placeholder visuals now that a real agent
                                    // exists.
                                    GameNetwork.WriteMessage(new RemoveAgentVisualsForPeer(component.GetNetworkPeer()));
                                    GameNetwork.EndBroadcastModuleEvent(GameNetwork.EventBroadcastFlags.None);
                                }
                                // Clearing the flag stops this loop from spawning the peer again
                                // and lets SpawnAgents rebuild visuals after the agent is gone.
                                component.HasSpawnedAgentVisuals = false;
                                MPPerkObject.GetPerkHandler(component)?.OnEvent(MPPerkCondition.PerkEventFlags.SpawnEnd);
                            }
                        }
                    }
                }
            }
        }

		protected override void SpawnAgents()
		{
            // Team 1's culture is used for the attacker side and team 2's for the other side, both
            // read from the server options on every pass.
            BasicCultureObject cultureTeam1 = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam1.GetStrValue());
			BasicCultureObject cultureTeam2 = MBObjectManager.Instance.GetObject<BasicCultureObject>(MultiplayerOptions.OptionType.CultureTeam2.GetStrValue());
			foreach (NetworkCommunicator networkPeer in GameNetwork.NetworkPeers)
			{
				if (networkPeer.IsSynchronized)
				{
					MissionPeer component = networkPeer.GetComponent<MissionPeer>();
					// Peers already showing visuals, without a team, or spectating are skipped,
					// and so is any peer whose respawn timer has not elapsed.
					if (component != null && component.ControlledAgent == null && !component.HasSpawnedAgentVisuals && component.Team != null && component.Team != Mission.SpectatorTeam && component.SpawnTimer.Check(Mission.CurrentTime))
					{
						BasicCultureObject basicCultureObject = ((component.Team.Side == BattleSideEnum.Attacker) ? cultureTeam1 : cultureTeam2);
                        MPHeroClass mPHeroClassForPeer = MultiplayerClassDivisions.GetMPHeroClassForPeer(component);
                        int classUnavailable;
                        // classUnavailable is 1 when there is no class or the peer cannot afford
                        // it. For example, cost 120 with 100 gold means the selection falls back to
                        // index 0. No visuals are built this pass, and the next pass retries.
                        if (mPHeroClassForPeer == null) classUnavailable = 1;
                        else classUnavailable = (mPHeroClassForPeer.TroopCasualCost > GameMode.GetCurrentGoldForPeer(component)) ? 1 : 0;
                        if (classUnavailable != 0)
						{
							// The reset is broadcast only on a real change, so a peer already at
							// index 0 gets no repeated message each pass.
							if (component.SelectedTroopIndex != 0)
							{
								component.SelectedTroopIndex = 0;
								GameNetwork.BeginBroadcastModuleEvent();
								GameNetwork.WriteMessage(new UpdateSelectedTroopIndex(networkPeer, 0));
								GameNetwork.EndBroadcastModuleEvent(GameNetwork.EventBroadcastFlags.ExcludeOtherTeamPlayers, networkPeer);
							}
							continue;
						}
						BasicCharacterObject heroCharacter = mPHeroClassForPeer.HeroCharacter;
						// Perk alternatives overwrite slots on a clone, as in OnTick, so the hero
						// character's own equipment stays unchanged.
						Equipment equipment = heroCharacter.Equipment.Clone();
						IEnumerable<(EquipmentIndex, EquipmentElement)> alternativeEquipments = MPPerkObject.GetOnSpawnPerkHandler(component)?.GetAlternativeEquipments(true);
						if (alternativeEquipments != null)
						{
							foreach (var item in alternativeEquipments)
							{
								equipment[item.Item1] = item.Item2;
							}
						}
						AgentBuildData agentBuildData = new AgentBuildData(heroCharacter);
						agentBuildData.MissionPeer(component);
						agentBuildData.Equipment(equipment);
						agentBuildData.Team(component.Team);
						agentBuildData.IsFemale((component.Peer.IsFemale));
						// Body properties and clothing colors pick the culture by comparing
						// against AttackerTeam, while the culture chosen above compares the team's
						// side.
						agentBuildData.BodyProperties(GetBodyProperties(component, (component.Team == Mission.AttackerTeam) ? cultureTeam1 : cultureTeam2));
						agentBuildData.VisualsIndex(0);
						agentBuildData.ClothingColor1((component.Team == Mission.AttackerTeam) ? basicCultureObject.Color : basicCultureObject.ClothAlternativeColor);
						agentBuildData.ClothingColor2((component.Team == Mission.AttackerTeam) ? basicCultureObject.Color2 : basicCultureObject.ClothAlternativeColor2);
						agentBuildData.TroopOrigin(new BasicBattleAgentOrigin(heroCharacter));
						// Because VisualsIndex was set to 0 above, only
						// ShouldSpawnVisualsForServer decides whether the peer is marked as having
						// visuals. That mark is what lets OnTick pick the peer up.
						if (GameMode.ShouldSpawnVisualsForServer(networkPeer) && agentBuildData.AgentVisualsIndex == 0)
						{
							component.HasSpawnedAgentVisuals = true;
							component.EquipmentUpdatingExpired = false;
						}
						GameMode.HandleAgentVisualSpawning(networkPeer, agentBuildData, 0);
					}
				}
			}
		}

		public override bool AllowEarlyAgentVisualsDespawning(MissionPeer lobbyPeer)
		{
			// Every peer may have its visuals removed early.
			return true;
		}

		/// <summary>
		/// The respawn delay is 3 during warmup. Otherwise the attacker side reads
		/// RespawnPeriodTeam1 and the defender side reads RespawnPeriodTeam2, and a peer with no
		/// team or another side gets -1.
		/// </summary>
		public override int GetMaximumReSpawnPeriodForPeer(MissionPeer peer)
		{
			if (GameMode.WarmupComponent != null && GameMode.WarmupComponent.IsInWarmup)
			{
				return 3;
			}
			if (peer.Team != null)
			{
				if (peer.Team.Side == BattleSideEnum.Attacker)
				{
					return MultiplayerOptions.OptionType.RespawnPeriodTeam1.GetIntValue();
				}
				if (peer.Team.Side == BattleSideEnum.Defender)
				{
					return MultiplayerOptions.OptionType.RespawnPeriodTeam2.GetIntValue();
				}
			}
			return -1;
		}

		protected override bool IsRoundInProgress()
		{
			// A round counts as in progress only while the mission state is Continuing.
			return Mission.Current.CurrentState == Mission.State.Continuing;
		}

		/// <summary>
		/// Charges the class cost by looking up the peer's culture class list and indexing it with
		/// SelectedTroopIndex. For example, 300 gold with a class costing 120 leaves 180. ElementAt
		/// throws if the index is past the end of the list.
		/// </summary>
		private void OnAllAgentsFromPeerSpawnedFromVisuals(MissionPeer peer)
		{
			bool isAttacker = peer.Team == base.Mission.AttackerTeam;
			IEnumerable<MPHeroClass> mPHeroClasses = MultiplayerClassDivisions.GetMPHeroClasses(MBObjectManager.Instance.GetObject<BasicCultureObject>(isAttacker ? MultiplayerOptions.OptionType.CultureTeam1.GetStrValue() : MultiplayerOptions.OptionType.CultureTeam2.GetStrValue()));
			MPHeroClass mPHeroClass = mPHeroClasses.ElementAt<MPHeroClass>(peer.SelectedTroopIndex);
			GameMode.ChangeCurrentGoldForPeer(peer, GameMode.GetCurrentGoldForPeer(peer) - mPHeroClass.TroopCasualCost);
		}
	}
}

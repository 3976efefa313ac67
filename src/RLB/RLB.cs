/*
 * Runs a squad flag mode on the server: each squad, keyed by team, troop and variant, owns one
 * banner, and a ticket is charged per spawn. Static dictionaries hold all state: per-player slots
 * keyed by display name, per-squad slots keyed by "team+troop+variant", dropped banners by prop
 * index and agents by index. Mission events (spawn, pick-up, drop, death, mount, disconnect)
 * update these slots. FlagTick, whose timers count calls to it, validates them, runs the despawn
 * and capture countdowns and clears the spawn verdict that IsAllowedToSpawn caches. Captures cost
 * the flag's own side tickets through setScore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SwordMusketCommon;
using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.RLB
{
	internal static class RLB
	{
		public static void loadConfig()
		{
		}

		/// <summary>
		/// Registers a fresh slot set for the player, replacing any set under the same display
		/// name: no flag troop or team (-1), variant 1 for both the flag and the chosen troop, and
		/// no remembered banner slot.
		/// </summary>
		public static void OnConnect(MissionPeer player)
		{
			Dictionary<int, int> slots = new Dictionary<int, int>
			{
				{
					RLB.slot_player_flag_troop,
					-1
				},
				{
					RLB.slot_player_flag_team,
					-1
				},
				{
					RLB.slot_player_flag_troop_temp_add,
					1
				},
				{
					RLB.slot_player_troop_temp_add,
					1
				},
				{
					RLB.slot_player_flag_slot,
					-1
				}
			};
			RLB.playerSlots[player.DisplayedName] = slots;
		}

		/// <summary>
		/// Drops any carried banner so it becomes a ground item before the player's slots are
		/// discarded; the empty catch absorbs a failed removal, such as one for a null player.
		/// </summary>
		public static void OnDisconnect(MissionPeer player)
		{
			Agent agent = (player != null) ? player.ControlledAgent : null;
			if (agent != null)
			{
				int bannerIndex = RLB.findBannerIndex(agent);
				if (bannerIndex >= 0)
				{
					agent.DropItem((EquipmentIndex)bannerIndex, WeaponClass.Undefined);
				}
			}
			try
			{
				RLB.playerSlots.Remove(player.DisplayedName);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the first equipment slot from 0 to 4 that holds a banner, or -1 when none does.
		/// </summary>
		private static int findBannerIndex(Agent player)
		{
			for (int i = 0; i <= 4; i++)
			{
				if (RLB.isBannerPresent(player, i))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// False for mounts and for agents without equipment; otherwise true only when the slot
		/// holds an item of type Banner.
		/// </summary>
		private static bool isBannerPresent(Agent agent, int index)
		{
			return agent != null && !agent.IsMount && agent.Equipment != null && agent.Equipment[index].Item != null && agent.Equipment[index].Item.Type == ItemObject.ItemTypeEnum.Banner;
		}

		/// <summary>
		/// Clears squads and agents and re-arms initScoreOnce, but keeps player slots and the
		/// banner registry.
		/// </summary>
		public static void ResetStuff()
		{
			RLB.troopSlots.Clear();
			RLB.agents.Clear();
			RLB.once = true;
		}

		/// <summary>
		/// Gives both sides RLBTickets once per reset; 'once' is cleared only after both setScore
		/// calls succeed, so any exception leaves it armed and the next call, which FlagTick makes
		/// each time it runs, tries again.
		/// </summary>
		public static void initScoreOnce()
		{
			if (RLB.once)
			{
				try
				{
					RLB.Team1Score = 0;
					RLB.Team2Score = 0;
					RLB.setScore(Mission.Current.Teams.Attacker, Config.Get().RLBTickets);
					RLB.setScore(Mission.Current.Teams.Defender, Config.Get().RLBTickets);
					RLB.once = false;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Adds the delta to Team1Score for TeamIndex 1 or to Team2Score for any other index,
		/// clamps the total at zero and forwards only the part actually applied. Example:
		/// Team1Score 3 and score -5 give -2, so score becomes -5 - (-2) = -3, Team1Score becomes 0
		/// and the behaviour receives -3.
		/// </summary>
		public static void setScore(Team team, int score)
		{
			if (team.TeamIndex == 1)
			{
				RLB.Team1Score += score;
				if (RLB.Team1Score < 0)
				{
					score -= RLB.Team1Score;
					RLB.Team1Score = 0;
				}
			}
			else
			{
				RLB.Team2Score += score;
				if (RLB.Team2Score < 0)
				{
					score -= RLB.Team2Score;
					RLB.Team2Score = 0;
				}
			}
			Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().setScore(team, score);
		}

		/// <summary>
		/// TeamIndex 1 reads Team1Score; every other index reads Team2Score.
		/// </summary>
		public static int getScore(Team team)
		{
			if (team.TeamIndex != 1)
			{
				return RLB.Team2Score;
			}
			return RLB.Team1Score;
		}

		/// <summary>
		/// Handles "-assign N" with exactly one argument and 1 &lt;= N &lt;= 60 from a synchronized
		/// peer by storing N as the player's troop variant and confirming in chat, then returns
		/// false. Any other message, a bad argument such as "-assign 0" or "-assign 7 x", or an
		/// exception caught below returns true.
		/// </summary>
		public static bool callChatcommand(NetworkCommunicator fromPeer, string message)
		{
			bool result;
			try
			{
				if (message.StartsWith("-assign "))
				{
					string[] parts = message.Split(new char[]
					{
						' '
					});
					int variant;
					if (parts.Length == 2 && int.TryParse(parts[1], out variant) && variant >= 1 && variant <= 60 && fromPeer.IsSynchronized)
					{
						MissionPeer component = fromPeer.GetComponent<MissionPeer>();
						RLB.playerSlots[component.DisplayedName][RLB.slot_player_troop_temp_add] = variant;
						CommonMethods.SendChatMessageToPeer(component.GetNetworkPeer(), "You set your troopVariant to: " + parts[1], "#FFFFFFFF");
						result = false;
						return result;
					}
				}
			}
			catch
			{
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Deletes every banner the recorded agent carries instead of dropping it, so no ground
		/// item is left; throws if the index is not in agents.
		/// </summary>
		private static void removeFlagFromAgentIndex(int agentIndex)
		{
			Agent agent = RLB.agents[agentIndex];
			for (int i = 0; i <= 4; i++)
			{
				if (RLB.isBannerPresent(agent, i))
				{
					agent.RemoveEquippedWeapon((EquipmentIndex)i);
				}
			}
		}

		/// <summary>
		/// Marks the dropped banner to expire and asks for its deletion on the next tick, then
		/// unregisters its prop index.
		/// </summary>
		private static void removeFlagFromPropIndex(int propIndex)
		{
			SpawnedItemEntity spawnedItemEntity = RLB.banners[propIndex];
			spawnedItemEntity.HasLifeTime = true;
			spawnedItemEntity.RequestDeletionOnNextTick();
			try
			{
				RLB.banners.Remove(propIndex);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Mounting drops the first banner found, so a rider never keeps a flag.
		/// </summary>
		public static void OnMount(Agent agent)
		{
			int bannerIndex = RLB.findBannerIndex(agent);
			if (bannerIndex >= 0)
			{
				agent.DropItem((EquipmentIndex)bannerIndex, WeaponClass.Undefined);
			}
		}

		/// <summary>
		/// Keeps at most one banner after a pick-up; then, if the item is a registered squad flag,
		/// makes the picker its carrier and applies the capture rules, while an unregistered banner
		/// is stripped from the agent.
		/// </summary>
		public static void PickedUpItem(Agent agent, SpawnedItemEntity item)
		{
			MissionPeer missionPeer = agent.MissionPeer;
			List<int> bannerSlots = new List<int>();
			for (int i = 0; i <= 4; i++)
			{
				if (RLB.isBannerPresent(agent, i))
				{
					bannerSlots.Add(i);
				}
			}
			// With two or more banners one is dropped: first any banner other than the one picked
			// up; failing that, the first copy of the picked item when no slot is remembered, or
			// the remembered slot when it holds that item; finally the first banner slot.
			if (bannerSlots.Count > 1)
			{
				bool dropped = false;
				foreach (int slot in bannerSlots)
				{
					if (item.WeaponCopy.Item != agent.Equipment[slot].Item)
					{
						agent.DropItem((EquipmentIndex)slot, WeaponClass.Undefined);
						dropped = true;
						break;
					}
				}
				if (!dropped && RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_slot] == -1)
				{
					foreach (int slot in bannerSlots)
					{
						if (item.WeaponCopy.Item == agent.Equipment[slot].Item)
						{
							agent.DropItem((EquipmentIndex)slot, WeaponClass.Undefined);
							dropped = true;
							break;
						}
					}
				}
				else if (!dropped)
				{
					int flagSlot = RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_slot];
					if (RLB.isBannerPresent(agent, flagSlot) && item.WeaponCopy.Item == agent.Equipment[flagSlot].Item)
					{
						agent.DropItem((EquipmentIndex)flagSlot, WeaponClass.Undefined);
						dropped = true;
					}
				}
				if (!dropped)
				{
					foreach (int slot in bannerSlots)
					{
						agent.DropItem((EquipmentIndex)slot, WeaponClass.Undefined);
						break;
					}
				}
			}
			if (item.WeaponCopy.Item.ItemType == ItemObject.ItemTypeEnum.Banner)
			{
				int flagIndex = RLB.findFlagPropIndex(item);
				string troopKey = RLB.findTroopWithFlag(flagIndex);
				// findTroopWithFlag(-1) can match a squad with no dropped prop, so the flagIndex
				// check is needed to reject banners missing from the registry.
				if (RLB.troopSlots.ContainsKey(troopKey) && flagIndex != -1)
				{
					// The player's flag fields now name this squad, so DroppedItem and FlagTick
					// rebuild the same key from them.
					RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop] = RLB.troopSlots[troopKey][RLB.slot_troop_flag_troopID];
					RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_team] = RLB.troopSlots[troopKey][RLB.slot_troop_flag_team];
					RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop_temp_add] = RLB.troopSlots[troopKey][RLB.slot_troop_flag_tempadd];
					RLB.troopSlots[troopKey][RLB.slot_troop_flag_prop] = -1;
					RLB.troopSlots[troopKey][RLB.slot_troop_flag_agent] = agent.Index;
					RLB.agents[agent.Index] = agent;
					RLB.troopSlots[troopKey][RLB.slot_troop_flag_despawn_time] = -1;
					// Remembers the last slot holding a banner, which the next multi-banner
					// pick-up uses to choose the copy to drop.
					for (int j = 0; j <= 4; j++)
					{
						if (agent.Equipment[j].Item != null && agent.Equipment[j].Item.Type == ItemObject.ItemTypeEnum.Banner)
						{
							RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_slot] = j;
						}
					}
					// A mounted picker has the flag dropped straight back.
					if (agent.HasMount)
					{
						for (int k = 0; k <= 4; k++)
						{
							if (agent.Equipment[k].Item != null && agent.Equipment[k].Item.Type == ItemObject.ItemTypeEnum.Banner)
							{
								agent.DropItem((EquipmentIndex)k, WeaponClass.Undefined);
							}
						}
					}
					// A pick-up by the flag's own team cancels the countdown; the first enemy
					// pick-up starts it at RLBCaptureTime; an enemy pick-up while it stands at 0,
					// where FlagTick parks it once a carrier loses the flag, captures at once.
					if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_team] == agent.Team.TeamIndex)
					{
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_capture_time] = -1;
					}
					else if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_capture_time] == -1)
					{
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_capture_time] = Config.Get().RLBCaptureTime;
					}
					else if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_capture_time] == 0)
					{
						// The captured banner is deleted rather than dropped.
						for (int l = 0; l <= 4; l++)
						{
							if (agent.Equipment[l].Item != null && agent.Equipment[l].Item.Type == ItemObject.ItemTypeEnum.Banner)
							{
								agent.RemoveEquippedWeapon((EquipmentIndex)l);
							}
						}
						// Dynamic points give RLBDynCapturePointsPerSoldier for each synchronized
						// peer on the flag's team with its troop and variant, clamped by max then
						// min. Example: 4 soldiers at 5 points give 20; with max 15 and min 10 the
						// award is 15.
						int capturePoints = Config.Get().RLBCapturePoints;
						if (Config.Get().RLBDynamicCapturePoints)
						{
							capturePoints = 0;
							foreach (NetworkCommunicator peer in GameNetwork.NetworkPeers)
							{
								if (peer.IsSynchronized)
								{
									MissionPeer component = peer.GetComponent<MissionPeer>();
									if (component.SelectedTroopIndex == RLB.troopSlots[troopKey][RLB.slot_troop_flag_troopID] && component.Team.TeamIndex == RLB.troopSlots[troopKey][RLB.slot_troop_flag_team] && RLB.playerSlots[component.DisplayedName][RLB.slot_player_troop_temp_add] == RLB.troopSlots[troopKey][RLB.slot_troop_flag_tempadd])
									{
										capturePoints += Config.Get().RLBDynCapturePointsPerSoldier;
									}
								}
							}
							capturePoints = Math.Min(capturePoints, Config.Get().RLBDynCapturePointsMax);
							capturePoints = Math.Max(capturePoints, Config.Get().RLBDynCapturePointsMin);
						}
						// The flag's own side pays the capture points as lost tickets.
						if (Mission.Current.Teams.Attacker.TeamIndex == RLB.troopSlots[troopKey][RLB.slot_troop_flag_team])
						{
							RLB.setScore(Mission.Current.Teams.Attacker, capturePoints * -1);
						}
						else
						{
							RLB.setScore(Mission.Current.Teams.Defender, capturePoints * -1);
						}
						string enemyFlagMessage = missionPeer.DisplayedName + " captured an enemy flag for " + capturePoints.ToString() + " tickets";
						string alliedFlagMessage = missionPeer.DisplayedName + " captured an allied flag for " + capturePoints.ToString() + " tickets";
						string neutralMessage = missionPeer.DisplayedName + " captured a flag for " + capturePoints.ToString() + " tickets";
						// The capturer's team gets the green enemy-flag message, peers on neither
						// Attacker nor Defender the white neutral one, and everyone else the red
						// allied-flag message.
						foreach (NetworkCommunicator peer in GameNetwork.NetworkPeers)
						{
							if (peer.IsSynchronized)
							{
								if (missionPeer.Team == peer.GetComponent<MissionPeer>().Team)
								{
									CommonMethods.SendChatMessageToPeer(peer, enemyFlagMessage, "#00FF00FF");
								}
								else if (peer.GetComponent<MissionPeer>().Team != Mission.Current.Teams.Attacker && peer.GetComponent<MissionPeer>().Team != Mission.Current.Teams.Defender)
								{
									CommonMethods.SendChatMessageToPeer(peer, neutralMessage, "#FFFFFFFF");
								}
								else
								{
									CommonMethods.SendChatMessageToPeer(peer, alliedFlagMessage, "#FF0000FF");
								}
							}
						}
						// Resets the squad to having no flag anywhere, so IsAllowedToSpawn next
						// reports a normal spawn and FlagTick runs no timers for it.
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_prop] = -1;
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_agent] = -1;
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_despawn_time] = -1;
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_capture_time] = -1;
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = -1;
					}
				}
				else
				{
					// Registers the agent so removeFlagFromAgentIndex can look it up.
					RLB.agents[agent.Index] = agent;
					RLB.removeFlagFromAgentIndex(agent.Index);
				}
				// The banner is now carried, so its prop index leaves the registry.
				try
				{
					RLB.banners.Remove(flagIndex);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Linear search for the squad whose dropped prop index equals flagIndex; returns the empty
		/// string when none matches.
		/// </summary>
		private static string findTroopWithFlag(int flagIndex)
		{
			foreach (KeyValuePair<string, Dictionary<int, int>> entry in RLB.troopSlots)
			{
				if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] == flagIndex)
				{
					return entry.Key;
				}
			}
			return "";
		}

		/// <summary>
		/// Reverse lookup by reference in the banner registry; -1 when the item was never
		/// registered.
		/// </summary>
		private static int findFlagPropIndex(SpawnedItemEntity item)
		{
			foreach (KeyValuePair<int, SpawnedItemEntity> entry in RLB.banners)
			{
				if (entry.Value == item)
				{
					return entry.Key;
				}
			}
			return -1;
		}

		/// <summary>
		/// Registers a dropped banner as the ground prop of the squad named by the dropper's flag
		/// fields, clears its carrier and starts the despawn countdown. The prop index is 1 while
		/// key 1 is free, otherwise one above the largest key: keys {1, 2, 5} give 6. An elli of 0
		/// makes IsAllowedToSpawn refuse until FlagTick clears it.
		/// </summary>
		public static void DroppedItem(Agent agent, SpawnedItemEntity item)
		{
			if (item.WeaponCopy.Item.ItemType == ItemObject.ItemTypeEnum.Banner)
			{
				MissionPeer missionPeer = agent.MissionPeer;
				int team = RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_team];
				int troop = RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop];
				int tempAdd = RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop_temp_add];
				string key = team.ToString() + "+" + troop.ToString() + "+" + tempAdd.ToString();
				int propIndex = 1;
				if (RLB.banners.ContainsKey(1))
				{
					propIndex = RLB.banners.Keys.Max() + 1;
				}
				propIndex = Math.Max(0, propIndex);
				RLB.troopSlots[key][RLB.slot_troop_flag_prop] = propIndex;
				RLB.banners[propIndex] = item;
				RLB.troopSlots[key][RLB.slot_troop_flag_agent] = -1;
				RLB.troopSlots[key][RLB.slot_troop_flag_elli] = 0;
				RLB.troopSlots[key][RLB.slot_troop_flag_despawn_time] = Config.Get().RLBDespawnTime;
			}
		}

		/// <summary>
		/// When RLBBlockFlagTK is on, damage from a teammate to an agent carrying any banner is
		/// added back to that agent's health.
		/// </summary>
		public static void FlaggerTK(Agent affectedAgent, Agent affectorAgent, float damage)
		{
			if (!Config.Get().RLBBlockFlagTK)
			{
				return;
			}
			if (affectorAgent != null && affectedAgent.Team == affectorAgent.Team)
			{
				int bannerIndex = -1;
				for (int i = 0; i <= 4; i++)
				{
					if (RLB.isBannerPresent(affectedAgent, i))
					{
						bannerIndex = i;
					}
				}
				if (bannerIndex != -1)
				{
					affectedAgent.Health += damage;
				}
			}
		}

		/// <summary>
		/// Drops the last banner slot found, then restarts the player's spawn timer with
		/// RLBSpawnTime; agents without a peer skip the timer.
		/// </summary>
		public static void OnDie(Agent killedAgent, Agent killerAgent)
		{
			int bannerIndex = -1;
			for (int i = 0; i <= 4; i++)
			{
				if (RLB.isBannerPresent(killedAgent, i))
				{
					bannerIndex = i;
				}
			}
			if (bannerIndex >= 0)
			{
				killedAgent.DropItem((EquipmentIndex)bannerIndex, WeaponClass.Undefined);
			}
			MissionPeer missionPeer = killedAgent.MissionPeer;
			if (missionPeer == null)
			{
				return;
			}
			missionPeer.SpawnTimer.Reset(Mission.Current.CurrentTime, Config.Get().RLBSpawnTime);
		}

		/// <summary>
		/// Per squad, in order: forget a prop whose registry entry is missing or no longer a
		/// banner; forget a carrier that is inactive, holds no banner or whose flag fields name
		/// another squad; if both prop and carrier remain, delete both; clear the spawn cache; then
		/// run the despawn and capture countdowns.
		/// </summary>
		public static void FlagTick()
		{
			RLB.initScoreOnce();
			foreach (KeyValuePair<string, Dictionary<int, int>> entry in RLB.troopSlots)
			{
				if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] >= 0)
				{
					// Any failure here, including a prop index missing from the registry, lands in
					// the catch.
					try
					{
						if (RLB.banners[RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop]].WeaponCopy.Item.ItemType != ItemObject.ItemTypeEnum.Banner)
						{
							throw new InvalidCastException();
						}
					}
					catch
					{
						// The stale index leaves the registry before slot 1 is cleared.
						try
						{
							RLB.banners.Remove(RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop]);
						}
						catch
						{
						}
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] = -1;
					}
				}
				// An invalid carrier, or any exception while checking it, only clears the agent
				// slot.
				if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] >= 0)
				{
					try
					{
						Agent agent = RLB.agents[RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent]];
						if (agent.IsActive())
						{
							bool hasBanner = false;
							for (int i = 0; i <= 4; i++)
							{
								if (RLB.isBannerPresent(agent, i))
								{
									hasBanner = true;
									break;
								}
							}
							if (hasBanner)
							{
								MissionPeer missionPeer = agent.MissionPeer;
								if (string.CompareOrdinal(RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_team].ToString() + "+" + RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop].ToString() + "+" + RLB.playerSlots[missionPeer.DisplayedName][RLB.slot_player_flag_troop_temp_add].ToString(), entry.Key) != 0)
								{
									RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
								}
							}
							else
							{
								RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
							}
						}
						else
						{
							RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
						}
					}
					catch
					{
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
					}
				}
				// A flag cannot be carried and lying on the ground at once, so such a squad loses
				// both copies.
				if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] >= 0 && RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] >= 0)
				{
					RLB.removeFlagFromAgentIndex(RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent]);
					RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
					RLB.removeFlagFromPropIndex(RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop]);
					RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] = -1;
				}
				// The next IsAllowedToSpawn call for this squad recomputes its verdict; later
				// calls before the next FlagTick reuse it.
				RLB.troopSlots[entry.Key][RLB.slot_troop_flag_elli] = -1;
				// The prop is deleted when the counter passes from 0 to -1, so a value of 3
				// removes it on the fourth call; the counter stops early once the prop is gone.
				int despawnTimer = RLB.troopSlots[entry.Key][RLB.slot_troop_flag_despawn_time];
				if (despawnTimer >= 0)
				{
					despawnTimer--;
					if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] == -1)
					{
						despawnTimer = -1;
					}
					else if (despawnTimer == -1)
					{
						RLB.removeFlagFromPropIndex(RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop]);
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] = -1;
					}
					RLB.troopSlots[entry.Key][RLB.slot_troop_flag_despawn_time] = despawnTimer;
				}
				// With no carrier the counter is parked at 0, so the next enemy pick-up captures
				// at once; a carrier from the flag's own team cancels it; otherwise it captures
				// when passing 0 to -1, so RLBCaptureTime 2 captures on the third call.
				int captureTimer = RLB.troopSlots[entry.Key][RLB.slot_troop_flag_capture_time];
				if (captureTimer >= 0)
				{
					captureTimer--;
					if (RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] == -1)
					{
						captureTimer = 0;
					}
					else if (RLB.agents[RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent]].Team.TeamIndex == RLB.troopSlots[entry.Key][RLB.slot_troop_flag_team])
					{
						captureTimer = -1;
					}
					else if (captureTimer == -1)
					{
						// Same capture as in PickedUpItem: the banner is deleted, the flag's side
						// loses the points, every synchronized peer is told and the squad is
						// reset.
						Agent carrier = RLB.agents[RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent]];
						for (int j = 0; j <= 4; j++)
						{
							if (RLB.isBannerPresent(carrier, j))
							{
								carrier.RemoveEquippedWeapon((EquipmentIndex)j);
							}
						}
						int capturePoints = Config.Get().RLBCapturePoints;
						if (Config.Get().RLBDynamicCapturePoints)
						{
							capturePoints = 0;
							foreach (NetworkCommunicator peer in GameNetwork.NetworkPeers)
							{
								if (peer.IsSynchronized)
								{
									MissionPeer component = peer.GetComponent<MissionPeer>();
									if (component.SelectedTroopIndex == RLB.troopSlots[entry.Key][RLB.slot_troop_flag_troopID] && component.Team.TeamIndex == RLB.troopSlots[entry.Key][RLB.slot_troop_flag_team] && RLB.playerSlots[component.DisplayedName][RLB.slot_player_troop_temp_add] == RLB.troopSlots[entry.Key][RLB.slot_troop_flag_tempadd])
									{
										capturePoints += Config.Get().RLBDynCapturePointsPerSoldier;
									}
								}
							}
							capturePoints = Math.Min(capturePoints, Config.Get().RLBDynCapturePointsMax);
							capturePoints = Math.Max(capturePoints, Config.Get().RLBDynCapturePointsMin);
						}
						if (Mission.Current.Teams.Attacker.TeamIndex == RLB.troopSlots[entry.Key][RLB.slot_troop_flag_team])
						{
							RLB.setScore(Mission.Current.Teams.Attacker, capturePoints * -1);
						}
						else
						{
							RLB.setScore(Mission.Current.Teams.Defender, capturePoints * -1);
						}
						MissionPeer carrierPeer = carrier.MissionPeer;
						string enemyFlagMessage = carrierPeer.DisplayedName + " captured an enemy flag for " + capturePoints.ToString() + " tickets";
						string alliedFlagMessage = carrierPeer.DisplayedName + " captured an allied flag for " + capturePoints.ToString() + " tickets";
						string neutralMessage = carrierPeer.DisplayedName + " captured a flag for " + capturePoints.ToString() + " tickets";
						foreach (NetworkCommunicator peer in GameNetwork.NetworkPeers)
						{
							if (peer.IsSynchronized)
							{
								if (carrierPeer.Team == peer.GetComponent<MissionPeer>().Team)
								{
									CommonMethods.SendChatMessageToPeer(peer, enemyFlagMessage, "#00FF00FF");
								}
								else if (peer.GetComponent<MissionPeer>().Team != Mission.Current.Teams.Attacker && peer.GetComponent<MissionPeer>().Team != Mission.Current.Teams.Defender)
								{
									CommonMethods.SendChatMessageToPeer(peer, neutralMessage, "#FFFFFFFF");
								}
								else
								{
									CommonMethods.SendChatMessageToPeer(peer, alliedFlagMessage, "#FF0000FF");
								}
							}
						}
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_prop] = -1;
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_agent] = -1;
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_despawn_time] = -1;
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_capture_time] = -1;
						RLB.troopSlots[entry.Key][RLB.slot_troop_flag_elli] = -1;
					}
					RLB.troopSlots[entry.Key][RLB.slot_troop_flag_capture_time] = captureTimer;
				}
			}
		}

		/// <summary>
		/// Returns 0 to refuse a spawn, 1 for a normal spawn and 2 when the squad's carrier
		/// qualifies, caching the verdict in the squad's elli slot until FlagTick clears it. A side
		/// whose mission score is 0 or less is always refused.
		/// </summary>
		public static int IsAllowedToSpawn(MissionPeer player)
		{
			if (Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().getScore(player.Team) <= 0)
			{
				return 0;
			}
			// Squad key "team+troop+variant": team 1, troop 3, variant 2 give "1+3+2".
			string troopKey = player.Team.TeamIndex.ToString() + "+" + player.SelectedTroopIndex.ToString() + "+" + RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add].ToString();
			if (!RLB.troopSlots.ContainsKey(troopKey))
			{
				// A squad's first spawn request creates its entry with no flag anywhere and a
				// cached verdict of 1.
				Dictionary<int, int> slots = new Dictionary<int, int>
				{
					{
						RLB.slot_troop_flag_team,
						player.Team.TeamIndex
					},
					{
						RLB.slot_troop_flag_prop,
						-1
					},
					{
						RLB.slot_troop_flag_agent,
						-1
					},
					{
						RLB.slot_troop_flag_despawn_time,
						-1
					},
					{
						RLB.slot_troop_flag_capture_time,
						-1
					},
					{
						RLB.slot_troop_flag_elli,
						1
					},
					{
						RLB.slot_troop_flag_tempadd,
						RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add]
					},
					{
						RLB.slot_troop_flag_troopID,
						player.SelectedTroopIndex
					}
				};
				RLB.troopSlots[troopKey] = slots;
				return 1;
			}
			if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] == -1)
			{
				if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_agent] == -1)
				{
					// Without a carrier, a flag lying on the ground blocks spawning; with no flag
					// at all the squad spawns normally.
					if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_prop] == -1)
					{
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 1;
						return 1;
					}
					RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 0;
					return 0;
				}
				else
				{
					Agent flagCarrier = RLB.agents[RLB.troopSlots[troopKey][RLB.slot_troop_flag_agent]];
					// A flag held by the other team blocks spawning.
					if (flagCarrier.Team.TeamIndex != RLB.troopSlots[troopKey][RLB.slot_troop_flag_team])
					{
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 0;
						return 0;
					}
					// Searches around the carrier with the larger of the two configured ranges,
					// scaled by 100; any enemy found inside the enemy range blocks spawning, and
					// allies inside the ally range are counted.
					float searchRadius = Math.Max(Config.Get().RLBAllyRange, Config.Get().RLBEnemyRange);
					searchRadius *= 100f;
					Vec2 searchCenter = flagCarrier.Position.AsVec2;
					Vec3 position = flagCarrier.Position;
					int nearbyAllies = 0;
					AgentProximityMap.ProximityMapSearchStruct search = AgentProximityMap.BeginSearch(Mission.Current, searchCenter, searchRadius, false);
					while (search.LastFoundAgent != null)
					{
						float distanceSquared = search.LastFoundAgent.Position.DistanceSquared(position);
						if (search.LastFoundAgent.Team != flagCarrier.Team)
						{
							if (distanceSquared < Config.Get().RLBEnemyRange * 100)
							{
								RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 0;
								return 0;
							}
						}
						else if (distanceSquared < Config.Get().RLBAllyRange * 100)
						{
							nearbyAllies++;
						}
						AgentProximityMap.FindNext(Mission.Current, ref search);
					}
					// Too few allies nearby is tolerated only when IsPosNearFlag holds for the
					// carrier's position and team.
					if (nearbyAllies < Config.Get().RLBAllyCount && !Mission.Current.GetMissionBehavior<MissionMultiplayerRLB>().IsPosNearFlag(flagCarrier.Position, flagCarrier.Team))
					{
						RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 0;
						return 0;
					}
					RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] = 2;
					return 2;
				}
			}
			else
			{
				// Returns the cached verdict; 0 or any other unexpected value refuses.
				if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] == 1)
				{
					return 1;
				}
				if (RLB.troopSlots[troopKey][RLB.slot_troop_flag_elli] != 2)
				{
					return 0;
				}
				return 2;
			}
		}

		/// <summary>
		/// True when the player's squad has no recorded carrier; the squad entry must already
		/// exist.
		/// </summary>
		public static bool SpawnsNormal(MissionPeer player)
		{
			string key = player.Team.TeamIndex.ToString() + "+" + player.SelectedTroopIndex.ToString() + "+" + RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add].ToString();
			return RLB.troopSlots[key][RLB.slot_troop_flag_agent] == -1;
		}

		/// <summary>
		/// Places the spawn at a random point around the squad's carrier: a unit offset along y is
		/// rotated about z by angle/100, from 1.00 to 4.99, and scaled by a range drawn from
		/// [RLBSpawnRangeMin, RLBSpawnRangeMax) divided by 100. Example: range 250 puts the spawn
		/// 2.5 units from the carrier.
		/// </summary>
		public static Vec3 ReturnSpawnPosition(MissionPeer player)
		{
			string key = player.Team.TeamIndex.ToString() + "+" + player.SelectedTroopIndex.ToString() + "+" + RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add].ToString();
			Agent agent = RLB.agents[RLB.troopSlots[key][RLB.slot_troop_flag_agent]];
			Vec3 carrierPosition = agent.Position;
			Vec3 offset = new Vec3(0f, 1f, 0f, -1f);
			Random random = new Random();
			int range = random.Next(Config.Get().RLBSpawnRangeMin, Config.Get().RLBSpawnRangeMax);
			int angle = random.Next(100, 500);
			offset.RotateAboutZ(angle / 100f);
			float distance = range;
			return carrierPosition + offset * (distance / 100f);
		}

		/// <summary>
		/// Records the player's current troop, team and variant as their flag fields and charges
		/// one ticket. withFlag 1 with a banner actually equipped registers the agent as the
		/// squad's carrier with timers and cache cleared; otherwise every banner is stripped from
		/// the new agent.
		/// </summary>
		public static void OnSpawn(MissionPeer player, int withFlag)
		{
			RLB.playerSlots[player.DisplayedName][RLB.slot_player_flag_troop] = player.SelectedTroopIndex;
			RLB.playerSlots[player.DisplayedName][RLB.slot_player_flag_team] = player.Team.TeamIndex;
			RLB.playerSlots[player.DisplayedName][RLB.slot_player_flag_troop_temp_add] = RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add];
			RLB.playerSlots[player.DisplayedName][RLB.slot_player_flag_slot] = -1;
			RLB.setScore(player.Team, -1);
			Agent controlledAgent = player.ControlledAgent;
			if (withFlag == 1)
			{
				withFlag = 2;
				for (int i = 0; i <= 4; i++)
				{
					if (RLB.isBannerPresent(controlledAgent, i))
					{
						withFlag = 1;
						RLB.playerSlots[player.DisplayedName][RLB.slot_player_flag_slot] = i;
					}
				}
			}
			if (withFlag == 1)
			{
				string key = player.Team.TeamIndex.ToString() + "+" + player.SelectedTroopIndex.ToString() + "+" + RLB.playerSlots[player.DisplayedName][RLB.slot_player_troop_temp_add].ToString();
				RLB.troopSlots[key][RLB.slot_troop_flag_team] = player.Team.TeamIndex;
				RLB.troopSlots[key][RLB.slot_troop_flag_prop] = -1;
				RLB.troopSlots[key][RLB.slot_troop_flag_agent] = controlledAgent.Index;
				RLB.agents[controlledAgent.Index] = controlledAgent;
				RLB.troopSlots[key][RLB.slot_troop_flag_despawn_time] = -1;
				RLB.troopSlots[key][RLB.slot_troop_flag_capture_time] = -1;
				RLB.troopSlots[key][RLB.slot_troop_flag_elli] = -1;
				return;
			}
			for (int j = 0; j <= 4; j++)
			{
				if (RLB.isBannerPresent(controlledAgent, j))
				{
					controlledAgent.RemoveEquippedWeapon((EquipmentIndex)j);
				}
			}
		}

		/// <summary>
		/// Player slots keyed by display name and indexed by the slot_player constants; the flag
		/// fields name the squad whose flag the player last spawned with or picked up.
		/// </summary>
		private static Dictionary<string, Dictionary<int, int>> playerSlots = new Dictionary<string, Dictionary<int, int>>();

		/// <summary>
		/// Squad slots keyed by "team+troop+variant" and indexed by the slot_troop constants; -1 in
		/// the prop, agent and timer slots means none or not running.
		/// </summary>
		private static Dictionary<string, Dictionary<int, int>> troopSlots = new Dictionary<string, Dictionary<int, int>>();

		/// <summary>
		/// Banners lying on the ground, by the prop index stored in a squad's prop slot.
		/// </summary>
		private static Dictionary<int, SpawnedItemEntity> banners = new Dictionary<int, SpawnedItemEntity>();

		/// <summary>
		/// Agents by Agent.Index, so squads can name a carrier by its index.
		/// </summary>
		private static Dictionary<int, Agent> agents = new Dictionary<int, Agent>();

		/// <summary>
		/// Set by ResetStuff and cleared by initScoreOnce once tickets are handed out.
		/// </summary>
		public static bool once = true;

		public const int slot_player_flag_troop = 0;

		public const int slot_player_flag_team = 1;

		public const int slot_player_flag_troop_temp_add = 2;

		/// <summary>
		/// Troop variant chosen with "-assign": 1 by default, 1 to 60 when set.
		/// </summary>
		public const int slot_player_troop_temp_add = 3;

		public const int slot_player_flag_slot = 4;

		public const int slot_troop_flag_team = 0;

		public const int slot_troop_flag_prop = 1;

		public const int slot_troop_flag_agent = 2;

		public const int slot_troop_flag_despawn_time = 3;

		public const int slot_troop_flag_capture_time = 4;

		/// <summary>
		/// Cached IsAllowedToSpawn verdict: -1 when not yet computed, otherwise 0, 1 or 2.
		/// </summary>
		public const int slot_troop_flag_elli = 5;

		public const int slot_troop_flag_tempadd = 6;

		public const int slot_troop_flag_troopID = 7;

		/// <summary>
		/// Local ticket totals, never below zero; setScore forwards each applied change to the
		/// mission behaviour.
		/// </summary>
		public static int Team1Score = 0;

		public static int Team2Score = 0;
	}
}

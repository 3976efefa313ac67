/*
 * Swaps a player's wielded weapon between its plain and bayonet forms, using two name maps filled
 * from SM_BayonetList.xml. readXML must run before Fix, since Fix only acts on names present in
 * the maps. Fix takes the wielded item's name text, removes the weapon, plays the bayonet
 * animation and equips the paired item in the same slot.
 */
namespace SwordMusketServer;

using System;
using System.Collections.Generic;
using System.Xml;
using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Multiplayer;
using TaleWorlds.MountAndBlade.Network.Messages;
using TaleWorlds.ObjectSystem;
using TaleWorlds.PlayerServices;

public static class FixBayonet
{
	/// <summary>
	/// Keys are plain weapon names and values the matching bayonet names; unfixBayonetList holds
	/// the same pairs reversed.
	/// </summary>
	public static Dictionary<string, string> fixBayonetList = new Dictionary<string, string>();
	public static Dictionary<string, string> unfixBayonetList = new Dictionary<string, string>();

	/// <summary>
	/// Reads the list of bayonet weapons.
	/// </summary>
	public static void readXML() {
		try {
			System.Console.WriteLine("Reading SMBayonetList.xml...");

			XmlDocument doc = new XmlDocument();
			doc.Load(ModuleHelper.GetModuleFullPath(SMServerConstants.ModuleName) + "ModuleData/SM_BayonetList.xml");
			foreach (XmlNode xmlNode in doc.SelectNodes("/BayonetWeapons/bayonetWeapon"))
			{
				string bayonetName = xmlNode.SelectSingleNode("name")?.InnerText;
				
				string plainName = xmlNode.SelectSingleNode("nonbayonetWeapon").SelectSingleNode("name")?.InnerText;
				
				// A repeated name overwrites the earlier pair. A missing name or node throws,
				// which stops reading while pairs already stored remain.
				fixBayonetList[plainName] = bayonetName;
				unfixBayonetList[bayonetName] = plainName;
			}
		}
		catch {
			System.Console.WriteLine("Error reading SMBayonetList.xml!");
		}
	}

	/// <summary>
	/// Checks if the wielded item has a bayonet attachment, if so, equip the bayonet gun.
	/// </summary>
	public static void Fix(NetworkCommunicator networkPeer) {
		
		if (networkPeer != null) {
			
			if (networkPeer.ControlledAgent != null) {
				Agent controlledAgent = networkPeer.ControlledAgent;
				
				if (controlledAgent.GetWieldedItemIndex(Agent.HandIndex.MainHand) != EquipmentIndex.None) {
					
					EquipmentIndex wieldedItemIndex = controlledAgent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
					string nameString = controlledAgent.Equipment[wieldedItemIndex].Item.Name.ToString();
					
					// The fix list is checked first, so a name present in both maps always gets
					// the bayonet version.
					if (fixBayonetList.ContainsKey(nameString)) {
						
						controlledAgent.RemoveEquippedWeapon(wieldedItemIndex);
						CommonMethods.AgentBayonetAnim(controlledAgent, 1);
						// The mapped name is used as an object ID for MBObjectManager, while the
						// match above uses the item's Name text, so each XML name must work as
						// both.
						MissionWeapon missionWeapon = new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>(fixBayonetList[nameString]), null, null);
						controlledAgent.EquipWeaponWithNewEntity(wieldedItemIndex, ref missionWeapon);
					}

					else if (unfixBayonetList.ContainsKey(nameString)) {
						
						controlledAgent.RemoveEquippedWeapon(wieldedItemIndex);
						CommonMethods.AgentBayonetAnim(controlledAgent, 0);
						MissionWeapon missionWeapon = new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>(unfixBayonetList[nameString]), null, null);
						controlledAgent.EquipWeaponWithNewEntity(wieldedItemIndex, ref missionWeapon);
					}
				}
			}
		}
	}
}

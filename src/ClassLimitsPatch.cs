/*
 * Enforces per-class troop limits when ClassLimitsOn is set, by correcting a player's troop choice
 * right after MissionPeer.SelectedTroopIndex is set. The team's side picks which map culture
 * option supplies the nation. The nation and the chosen index give a troop type, and
 * TroopTypes.IsAllowedToTakeClass decides from that type's Total and Percent settings. A refused
 * choice is reset to index 0. Because the postfix assigns the same property, each correction runs
 * this postfix again with the new index.
 */
namespace SwordMusketServer;

using System.Runtime.CompilerServices;
using HarmonyLib;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using SwordMusketCommon;
using static SwordMusketCommon.Nations;
using static SwordMusketCommon.TroopTypes;
using SwordMusketServer.CommonBehaviourServer;

[HarmonyPatch(typeof(MissionPeer), MethodType.Setter)]
[HarmonyPatch("SelectedTroopIndex")]
public class ClassLimitsPatch
{
    static void Postfix(int value, MissionPeer __instance)
    {
	    if (!Config.Get().ClassLimitsOn) {
		    return;
	    }
	    
	    // Used when the team's side is neither attacker nor defender.
	    NationsEnum nation = NationsEnum.Fransa;

	    if (__instance.Team.Side == BattleSideEnum.Attacker) {
		    nation =  Nations.GetNationsbyNativeString(MultiplayerOptions.OptionType.CultureTeam1.GetStrValue(MultiplayerOptions.MultiplayerOptionsAccessMode.CurrentMapOptions));
	    }
	    if (__instance.Team.Side == BattleSideEnum.Defender) {
		    nation =  Nations.GetNationsbyNativeString(MultiplayerOptions.OptionType.CultureTeam2.GetStrValue(MultiplayerOptions.MultiplayerOptionsAccessMode.CurrentMapOptions));
	    }
	    
	    TroopTypesEnum troopType = TroopTypes.GetTroopTypeByNation(nation, value);

	    // In CavOnly mode, any non-cavalry choice is replaced by the nation's first cavalry class.
	    // A cavalry choice is accepted without the cavalry limit below.
	    if (Config.Get().CavOnly && troopType != TroopTypesEnum.Cavalry) {
		    __instance.SelectedTroopIndex = TroopTypes.ReturnFirstClassWithType(TroopTypesEnum.Cavalry, nation);
		    return;
	    }

	    if (Config.Get().CavOnly && troopType == TroopTypesEnum.Cavalry) {
		    return;
	    }
	    
	    // Only these six types are limited; a choice of any other type passes unchanged.
	    if (troopType == TroopTypesEnum.Light && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Light, Config.Get().LightsTotal, Config.Get().LightsPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
	    if (troopType == TroopTypesEnum.Skirmish && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Skirmish, Config.Get().SkirmsTotal, Config.Get().SkirmsPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
	    if (troopType == TroopTypesEnum.Artillery && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Artillery, Config.Get().ArtilleryTotal, Config.Get().ArtilleryPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
	    if (troopType == TroopTypesEnum.Cavalry && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Cavalry, Config.Get().CavalryTotal, Config.Get().CavalryPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
	    if (troopType == TroopTypesEnum.Specialist && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Specialist, Config.Get().SpecialistTotal, Config.Get().SpecialistPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
	    if (troopType == TroopTypesEnum.Guard && !TroopTypes.IsAllowedToTakeClass(nation, __instance, TroopTypesEnum.Guard, Config.Get().GuardTotal, Config.Get().GuardPercent)) {
		    __instance.SelectedTroopIndex = 0;
		    return;
	    }
    }
}

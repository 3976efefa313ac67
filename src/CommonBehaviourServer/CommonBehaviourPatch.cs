/*
 * Harmony postfix that puts a new CommonBehaviour in front of the default mission behaviors each
 * time MissionState.AddDefaultMissionBehaviorsTo returns.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.CommonBehaviourServer
{
    [HarmonyPatch(typeof(MissionState), "AddDefaultMissionBehaviorsTo")]
    public class CommonBehaviourPatch
    {
        private static IEnumerable<MissionBehavior> Postfix(
            IEnumerable<MissionBehavior> __result)
        {
            // A fresh instance is created on every call, and Concat keeps it first, ahead of all
            // default behaviors.
            __result = new List<MissionBehavior>
                    { new CommonBehaviour() }
                .Concat(__result);
            return __result;
        }
    }
}

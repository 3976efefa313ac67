/*
 * Registers the RLB multiplayer mode and opens its mission with a list of behaviors chosen by
 * whether the process is the server. The server list holds the RLB server logic, a spawn component
 * built from RLBSpawnFrameBehavior and RLBSpawningBehavior, and AI and panic handling. The client
 * list instead adds achievements, match history and recent players. Both lists carry
 * MissionMultiplayerRLBClient and a scoreboard built on RLBScoreboardData, which
 * MissionMultiplayerRLB looks up when it initializes.
 */
using SwordMusketCommon;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Multiplayer;
using TaleWorlds.MountAndBlade.Source.Missions;

namespace SwordMusketServer.RLB
{
    [ViewCreatorModule]
    public class MissionMultiplayerRLBMode : MissionBasedMultiplayerGameMode
    {
        public MissionMultiplayerRLBMode(string name) : base(name)
        {
        }

        /// <summary>
        /// The scene name passed in becomes the mission's initializer record.
        /// </summary>
        [MissionMethod]
        public override void StartMultiplayerGame(string scene)
        {
            // The array sizes are fixed at 19 and 18, so adding or removing a behavior means
            // changing the size to match the number of entries, or the initializer will not
            // compile.
            MissionState.OpenNew("RLB", new MissionInitializerRecord(scene), (Mission missionController) => GameNetwork.IsServer ? new MissionBehavior[19]
            {
                MissionLobbyComponent.CreateBehavior(),
                new MissionMultiplayerRLB(),
                new MissionMultiplayerRLBClient(),
                new MultiplayerTimerComponent(),
                new SpawnComponent(new RLBSpawnFrameBehavior(), new RLBSpawningBehavior()),
                new MissionLobbyEquipmentNetworkComponent(),
                new MultiplayerTeamSelectComponent(),
                new MissionHardBorderPlacer(),
                new MissionBoundaryPlacer(),
                new MissionBoundaryCrossingHandler(),
                new MultiplayerPollComponent(),
                new MultiplayerAdminComponent(),
                new MultiplayerGameNotificationsComponent(),
                new MissionOptionsComponent(),
                new MissionScoreboardComponent(new RLBScoreboardData()),
                new MissionAgentPanicHandler(),
                new AgentHumanAILogic(),
                new EquipmentControllerLeaveLogic(),
                new MultiplayerPreloadHelper()
            } : new MissionBehavior[18]
            {
                MissionLobbyComponent.CreateBehavior(),
                new MissionMultiplayerRLBClient(),
                new MultiplayerAchievementComponent(),
                new MultiplayerTimerComponent(),
                new MissionLobbyEquipmentNetworkComponent(),
                new MultiplayerTeamSelectComponent(),
                new MissionHardBorderPlacer(),
                new MissionBoundaryPlacer(),
                new MissionBoundaryCrossingHandler(),
                new MultiplayerPollComponent(),
                new MultiplayerGameNotificationsComponent(),
                new MissionOptionsComponent(),
                new MissionScoreboardComponent(new RLBScoreboardData()),
                MissionMatchHistoryComponent.CreateIfConditionsAreMet(),
                new EquipmentControllerLeaveLogic(),
                new MissionRecentPlayersComponent(),
                new MultiplayerPreloadHelper(),
                new MultiplayerAdminComponent()
            }, true, true);
        }
    }
}

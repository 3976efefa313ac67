/*
 * Registers a multiplayer game mode that opens a mission named "GfMode" on the given scene and
 * builds its behaviors from a factory that gives clients and the server different lists. Clients
 * get MultiplayerRoundComponent, the client-side mode, the UI-facing components and
 * MissionMatchHistoryComponent. The server instead gets MultiplayerRoundController, the
 * BattleNoFlags mode logic, a SpawnComponent pairing FlagDomination spawn frames with
 * BattleNoFlagsSpawningBehavior, and AgentHumanAILogic. Both sides share boundary, poll,
 * team-select, equipment and scoreboard components, with the scoreboard built on
 * BattleScoreboardData.
 */
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Multiplayer;

namespace SwordMusketServer.BattleNoFlags
{
    [ViewCreatorModule]
    public class GfMode : MissionBasedMultiplayerGameMode
    {
        /// <summary>
        /// The name is passed straight to the base game mode, which keeps it as the mode's name.
        /// </summary>
        public GfMode(string name) : base(name)
        {
        }

        /// <summary>
        /// The list is chosen when the engine invokes the behavior factory, not when this method
        /// runs. The first of the two trailing true arguments asks MissionState to add its default
        /// behaviors, which is where CommonBehaviourPatch puts CommonBehaviour in front of them.
        /// </summary>
        [MissionMethod]
        public override void StartMultiplayerGame(string scene)
        {
            // On the server, BattleNoFlags is created with the FlagDomination game type and spawns
            // use the FlagDomination spawn frames.
            MissionState.OpenNew(
                "GfMode",
                new(scene),
                missionController => !GameNetwork.IsServer
                    ? new MissionBehavior[]
                    {
                        MissionLobbyComponent.CreateBehavior(),
                        new MultiplayerRoundComponent(),
                        new MultiplayerWarmupComponent(),
                        new BattleNoFlagsModeClient(),
                        new MultiplayerTimerComponent(),
                        new MissionLobbyEquipmentNetworkComponent(),
                        new MultiplayerTeamSelectComponent(),
                        new MissionHardBorderPlacer(),
                        new MissionBoundaryPlacer(),
                        new AgentVictoryLogic(),
                        new MissionBoundaryCrossingHandler(),
                        new MultiplayerPollComponent(),
                        new MultiplayerGameNotificationsComponent(),
                        new TaleWorlds.MountAndBlade.Source.Missions.MissionOptionsComponent(),
                        new MissionScoreboardComponent(new BattleScoreboardData()),
                        MissionMatchHistoryComponent.CreateIfConditionsAreMet(),
                        new EquipmentControllerLeaveLogic(),
                        new MultiplayerPreloadHelper(),
                        new MultiplayerAdminComponent()
                    }
                    : new MissionBehavior[]
                    {
                        MissionLobbyComponent.CreateBehavior(), new MultiplayerRoundController(),
                        new BattleNoFlags(MultiplayerGameType.FlagDomination), new MultiplayerWarmupComponent(),
                        new BattleNoFlagsModeClient(), new MultiplayerTimerComponent(),
                        new SpawnComponent(new FlagDominationSpawnFrameBehavior(),
                            new BattleNoFlagsSpawningBehavior()),
                        new MissionLobbyEquipmentNetworkComponent(), new MultiplayerTeamSelectComponent(),
                        new MissionHardBorderPlacer(), new MissionBoundaryPlacer(), new AgentVictoryLogic(),
                        new AgentHumanAILogic(), new MissionBoundaryCrossingHandler(), new MultiplayerPollComponent(),
                        new MultiplayerAdminComponent(), new MultiplayerGameNotificationsComponent(),
                        new TaleWorlds.MountAndBlade.Source.Missions.MissionOptionsComponent(),
                        new MissionScoreboardComponent(new BattleScoreboardData()),
                        new EquipmentControllerLeaveLogic(), new MultiplayerPreloadHelper()
                    }, true, true);
        }
    }
}

/*
 * While a round is in progress, gives each eligible player one agent per round. The agent is built
 * from the hero class resolved for that peer and placed at a frame from the spawn component.
 * Raising SpawnCountThisRound after each spawn stops a second spawn in the same round. It is also
 * the count that BattleNoFlags reads to decide that a side with no agents left is beaten.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SwordMusketServer.BattleNoFlags
{
    /// <summary>
    /// Spawns every player of the two teams once a round, at a spawn point of its side, as the
    /// class it selected.
    /// </summary>
    public class BattleNoFlagsSpawningBehavior : SpawningBehaviorBase
    {
        public BattleNoFlagsSpawningBehavior()
        {
            IsSpawningEnabled = true;
        }

        protected override void SpawnAgents()
        {
            if (!IsRoundInProgress())
            {
                return;
            }
            foreach (NetworkCommunicator networkPeer in GameNetwork.NetworkPeers)
            {
                MissionPeer component = networkPeer.GetComponent<MissionPeer>();
                // Skipped here are peers that are not synchronized, that have no team or are on
                // the spectator team, that already control an agent, or that have already spawned
                // this round.
                if (!networkPeer.IsSynchronized || component?.Team == null || component.Team == Mission.SpectatorTeam
                    || component.ControlledAgent != null || component.SpawnCountThisRound > 0)
                {
                    continue;
                }
                MultiplayerClassDivisions.MPHeroClass heroClass = MultiplayerClassDivisions.GetMPHeroClassForPeer(component);
                // A peer whose class cannot be resolved gets no agent now and is checked again on
                // the next call.
                if (heroClass == null)
                {
                    continue;
                }
                Equipment equipment = heroClass.HeroCharacter.Equipment.Clone();
                // An item in the horse slot asks the spawn component for a mounted frame, and true
                // marks the spawn as an initial one.
                MatrixFrame spawnFrame = SpawnComponent.GetSpawnFrame(component.Team, equipment[EquipmentIndex.Horse].Item != null, true);
                Agent agent = Mission.SpawnAgent(new AgentBuildData(heroClass.HeroCharacter).MissionPeer(component).Team(component.Team)
                    .Equipment(equipment).InitialPosition(spawnFrame.origin));
                agent.WieldInitialWeapons();
                component.SpawnCountThisRound++;
            }
        }
    }
}

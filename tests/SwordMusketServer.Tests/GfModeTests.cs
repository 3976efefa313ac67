/*
 * Drives the GfMode round logic through host commands: the constructor starts the mode with three
 * joined players, and each test ticks the clock so they spawn, has a wield slot 2 and kills
 * defenders with hits, then checks the printed round and match messages, the status score, or the
 * mode behavior's own round-end checks.
 */
using TaleWorlds.MountAndBlade;
using Xunit;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// a attacks with a sword, b and c defend.
    /// </summary>
    public class GfModeTests
    {
        public GfModeTests()
        {
            Server.Start("GfMode");
            Server.Run("join a 1", "join b 2", "join c 3", "team a attacker", "team b defender", "team c defender");
        }

        [Fact]
        public void ASideWithNoOneLeftLosesTheRoundAndEveryoneSpawnsForTheNext()
        {
            // The one-second tick lets everyone spawn before a takes up slot 2.
            Server.Run("tick 1", "wield a 2");
            string output = Server.Run("hit a b 70", "tick 5");
            Assert.Null(Server.AgentOf("b"));
            // Five seconds after b's death the round still runs, because c still stands for the
            // defenders.
            Assert.DoesNotContain("Round 1 ended", output);

            output = Server.Run("hit a c 70", "tick 1");
            Assert.Contains("Round 1 ended. Winner: Attacker", output);
            Assert.Contains("Round 2 started", output);
            Assert.Contains("b spawned as battania_0_line for Defender", output);
            Assert.Contains("score Defender 0, Attacker 1", Server.Run("status"));
        }

        [Fact]
        public void TheLastRoundEndsTheMatchWithTheWinner()
        {
            string output = Server.Run("tick 1");
            // Each pass kills both defenders, which ends a round and respawns them, so three
            // passes end three rounds and, with them, the match.
            for (int round = 1; round <= 3; round++)
            {
                output = Server.Run("wield a 2", "hit a b 70", "hit a c 70", "tick 1");
            }

            Assert.Contains("Round 3 ended. Winner: Attacker", output);
            Assert.Contains("Match ended. Winner: Attacker", output);
            Assert.Contains("score Defender 0, Attacker 3", Server.Run("status"));
        }

        [Fact]
        public void ARoundEndsOnlyWhenASideThatSpawnedHasNoActiveAgentLeft()
        {
            BattleNoFlags.BattleNoFlags gameMode = Mission.Current.GetMissionBehavior<BattleNoFlags.BattleNoFlags>();
            // Before the first tick nobody has spawned, so neither side counts as beaten and no
            // winner is named.
            Assert.False(gameMode.CheckForRoundEnd());
            Assert.Null(gameMode.GetWinnerTeam());

            Server.Run("tick 1", "wield a 2", "hit a b 70");
            Assert.False(gameMode.CheckForRoundEnd());

            Server.Run("hit a c 70");
            Assert.True(gameMode.CheckForRoundEnd());
            Assert.Equal(Mission.Current.AttackerTeam, gameMode.GetWinnerTeam());
        }
    }
}

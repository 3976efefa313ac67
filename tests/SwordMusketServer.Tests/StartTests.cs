/*
 * Checks that loading the host registers the module's two game modes, its damage model and its
 * config file, and that a joined player spawns in either mode after a tick while a mistyped
 * command is refused.
 */
using System.IO;
using System.Linq;
using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace SwordMusketServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheHostLoadsTheModuleWithItsModesPatchesModelAndSettings()
        {
            Server.Start("RLB");

            Assert.Equal(new[] { "GfMode", "RLB" }, Module.CurrentModule.MultiplayerGameModeNames.OrderBy(name => name));
            Assert.IsType<CommonAgentApplyDamageModel>(MissionGameModels.Current.AgentApplyDamageModel);
            Assert.True(File.Exists(Config.GetConfigPath()));
            string output = Server.Run("join a 1", "chat a -assign 7", "chat a hello");
            // Joining sends the player its id; a valid -assign is confirmed and kept out of chat,
            // while ordinary text shows as chat.
            Assert.Contains("to a: Send2StringToClient Type=3 String1=Your PlayerID: 1", output);
            Assert.Contains("You set your troopVariant to: 7", output);
            Assert.DoesNotContain("a: -assign 7", output);
            Assert.Contains("a: hello", output);
        }

        [Theory]
        [InlineData("RLB")]
        [InlineData("GfMode")]
        public void AJoinedPlayerSpawnsAfterTickingAndAnUnknownCommandIsRefused(string mode)
        {
            Server.Start(mode);

            string output = Server.Run("join a 1", "team a attacker", "class a 0", "tick 2", "statsu", "status");

            // Class 0 of the attacker culture vlandia gives vlandia_0_line.
            Assert.Contains("a spawned as vlandia_0_line for Attacker", output);
            Assert.Contains("error: unknown command or wrong arguments: statsu", output);
            Assert.Contains("agent a: Attacker, health 100/100", output);
        }
    }
}

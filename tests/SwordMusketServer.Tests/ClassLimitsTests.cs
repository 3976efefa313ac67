/*
 * Checks the class-limit rules through the test Server harness. The constructor starts an RLB
 * mission, joins three players on two sides and turns limits on. Each test then changes one Config
 * setting, issues "class <player> <index>" commands and reads the granted class from the output.
 */
using TaleWorlds.MountAndBlade;
using Xunit;
using static SwordMusketCommon.Nations;
using static SwordMusketCommon.TroopTypes;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// a and c attack as vlandia (Fransa: class 2 skirmishers, 4 cavalry), b defends as battania
    /// (Britanya: class 1 skirmishers, 3 cavalry).
    /// </summary>
    public class ClassLimitsTests
    {
        public ClassLimitsTests()
        {
            Server.Start("RLB");
            Server.Run("join a 1", "join b 2", "join c 3", "team a attacker", "team b defender", "team c attacker");
            Config.Get().ClassLimitsOn = true;
        }

        [Fact]
        public void ATypeOverItsTotalFallsBackToClassZeroCountedByTeam()
        {
            // With one skirmisher allowed per team, a takes the attackers' slot, so c's request
            // for class 2 is refused, while b still gets the defenders' own slot.
            Config.Get().SkirmsTotal = 1;

            Assert.Contains("a has class 2 vlandia_2_skirmish", Server.Run("class a 2"));
            Assert.Contains("c has class 0 vlandia_0_line", Server.Run("class c 2"));
            Assert.Contains("b has class 1 battania_1_skirmish", Server.Run("class b 1"));
        }

        [Fact]
        public void ATypeOverItsPercentOfTheTeamFallsBackToClassZero()
        {
            // The attackers are a and c, so a's skirmisher is 1 of 2 (50%), within the limit,
            // while c's would make 2 of 2 (100%), so c falls back to class 0.
            Config.Get().SkirmsPercent = 50;

            Assert.Contains("a has class 2", Server.Run("class a 2"));
            Assert.Contains("c has class 0", Server.Run("class c 2"));
        }

        [Fact]
        public void CavalryOnlyTurnsEveryPickIntoTheNationsFirstCavalry()
        {
            Config.Get().CavOnly = true;

            Assert.Contains("a has class 4 vlandia_4_cavalry", Server.Run("class a 1"));
            Assert.Contains("b has class 3 battania_3_cavalry", Server.Run("class b 0"));
            Assert.Contains("c has class 4", Server.Run("class c 4"));
        }

        [Fact]
        public void WithTheLimitsOffEveryPickStays()
        {
            Config.Get().ClassLimitsOn = false;
            Config.Get().SkirmsTotal = 0;
            Config.Get().CavOnly = true;

            Assert.Contains("a has class 2", Server.Run("class a 2"));
        }

        [Fact]
        public void TheCountingRules()
        {
            MissionPeer a = Server.Host.Players["a"].GetComponent<MissionPeer>();
            MissionPeer b = Server.Host.Players["b"].GetComponent<MissionPeer>();
            Config.Get().ClassLimitsOn = false;
            Server.Run("class a 2", "class b 1");

            // With a already the attackers' skirmisher, a cap of 1 and 50% still allow it, but a
            // cap of 0 or a limit of 49% do not.
            Assert.True(IsAllowedToTakeClass(NationsEnum.Fransa, a, TroopTypesEnum.Skirmish, 1, 50));
            Assert.False(IsAllowedToTakeClass(NationsEnum.Fransa, a, TroopTypesEnum.Skirmish, 0, 100));
            Assert.False(IsAllowedToTakeClass(NationsEnum.Fransa, a, TroopTypesEnum.Skirmish, 1, 49));
            Assert.True(IsAllowedToTakeClass(NationsEnum.Britanya, b, TroopTypesEnum.Skirmish, 1, 100));
            Assert.Equal(TroopTypesEnum.Line, GetTroopTypeByNation(NationsEnum.Osmanli, 0));
            // A class index past the nation's list still maps to Line, and an unknown native
            // culture string maps to Fransa.
            Assert.Equal(TroopTypesEnum.Line, GetTroopTypeByNation(NationsEnum.Osmanli, 99));
            Assert.Equal(NationsEnum.Fransa, GetNationsbyNativeString("unknown"));
            Assert.Equal(NationsEnum.Osmanli, GetNationsbyNativeString("aserai"));
        }
    }
}

/*
 * Checks combat rules on a GfMode mission through the Server harness's text commands (wield, hit,
 * shoot, move, tick). It covers damage scaling by wielded item, bleeding, bandage healing, the
 * per-enemy damage record sent to clients, and the reversal of out-of-formation shots. Before each
 * test the constructor joins three players, sets their sides and ticks one second.
 */
using SwordMusketServer.CommonBehaviourServer;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// a and c attack, b defends; all stand at their side's spawn points in GfMode.
    /// </summary>
    public class CombatTests
    {
        public CombatTests()
        {
            Server.Start("GfMode");
            Server.Run("join a 1", "join b 2", "join c 3", "team a attacker", "team b defender", "team c attacker", "tick 1");
        }

        [Fact]
        public void TheDamageModelScalesMeleeAndHandlesBandagesAndGfMode()
        {
            // From 100 health, item 2 turns a 20 hit into 30 (70 left), the alt hit into 10, item
            // 1 deals nothing, and item 0 leaves 20 as is.
            Assert.Contains("a hit b for 30, health 70", Server.Run("wield a 2", "hit a b 20"));
            Assert.Contains("a hit b for 10, health 60", Server.Run("hit a b 20 alt"));
            Assert.Contains("a hit b for 0, health 60", Server.Run("wield a 1", "hit a b 20"));
            Assert.Contains("a hit b for 20, health 40", Server.Run("wield a 0", "hit a b 20"));
            // With GfMode on, the same hit deals 0; with Healing on as well, item 1 deals 1 and
            // health stays at 40.
            Config.Get().GfMode = true;
            Assert.Contains("a hit b for 0, health 40", Server.Run("hit a b 20"));
            Config.Get().Healing = true;
            Assert.Contains("a hit b for 1, health 40", Server.Run("wield a 1", "hit a b 20"));
        }

        [Fact]
        public void AHitOfMoreThan20BleedsFivePerFourSecondsUntilTheAttackerGetsTheKill()
        {
            Config.Get().Bleeding = true;
            // A hit of exactly 20 starts no bleeding (100 to 80), while 21 does, leaving 59.
            Assert.DoesNotContain("You start to bleed.", Server.Run("hit a b 20"));
            Assert.Contains("to b: Send2StringToClient Type=3 String1=You start to bleed.", Server.Run("hit a b 21"));
            // Ticks until the first bleed lands, at most 100 times; each later bleed of 5 comes a
            // full 4 seconds after the previous one, so health stays at 54 after 3.9 seconds and
            // drops to 49 only after 4.
            for (int i = 0; i < 100 && Server.AgentOf("b").Health == 59; i++)
            {
                Server.Run("tick 0.1");
            }
            Assert.Equal(54, Server.AgentOf("b").Health);
            Server.Run("tick 3.9");
            Assert.Equal(54, Server.AgentOf("b").Health);
            Server.Run("tick 0.1");
            Assert.Equal(49, Server.AgentOf("b").Health);
            Server.AgentOf("b").Health = 5;
            Assert.Contains("b was killed by a", Server.Run("tick 4"));
        }

        [Fact]
        public void BleedingTicksFourSecondsAfterTheStartOfANewMission()
        {
            Config.Get().Bleeding = true;
            // The 30 seconds ticked in the old mission do not count. In the new mission the hit
            // comes 1 second in, and the 3.5 second tick passes the 4 second mark once: 100 - 25 -
            // 5 = 70.
            Server.Run("tick 30");
            Server.Start("GfMode");
            Config.Get().Bleeding = true;
            Server.Run("join a 1", "join b 2", "team a attacker", "team b defender", "tick 1", "hit a b 25", "tick 3.5");

            Assert.Equal(70, Server.AgentOf("b").Health);
        }

        [Fact]
        public void NothingBleedsWithTheSettingOff()
        {
            Server.Run("hit a b 50", "tick 10");

            Assert.Equal(50, Server.AgentOf("b").Health);
            Assert.False(Server.AgentOf("b").GetComponent<CommonAgentComponent>().isBleeding);
        }

        [Fact]
        public void ABandageHealsUpTo20WithinTheMissingHealthAndMaxHealingAndClosesTheWound()
        {
            Config.Get().Healing = true;
            Config.Get().Bleeding = true;
            Config.Get().MaxHealing = 35;
            Server.Run("hit b a 50", "wield c 1");

            string output = Server.Run("hit c a 5");
            Assert.Contains("to a: Send2StringToClient Type=3 String1=c healed you up by 20 hitpoints.", output);
            Assert.Contains("to c: Send2StringToClient Type=3 String1=You healed a up by 20 hitpoints.", output);
            Assert.Contains("to a: Send2StringToClient Type=3 String1=c closed your wound.", output);
            // a starts at 50 and bleeding. The first bandage heals 20 (to 70), the second only 15
            // (to 85) because MaxHealing 35 caps the total, and the third heals nothing.
            Assert.Contains("c hit a for 1, health 70", output);
            Assert.Contains("c hit a for 1, health 85", Server.Run("hit c a 5"));
            Assert.Contains("a cannot be healed further.", Server.Run("hit c a 5"));
            Config.Get().MaxHealing = 100;
            Server.AgentOf("a").Health = 100;
            Assert.Contains("a is already fully healed.", Server.Run("hit c a 5"));
        }

        [Fact]
        public void DamageToEnemiesIsSentToEveryClientAndToALateJoiner()
        {
            Mission.Current.HitAgent(null, Server.AgentOf("b"), 10, false, false);
            Assert.Equal(90, Server.AgentOf("b").Health);

            string output = Server.Run("wield a 2", "hit a b 10", "hit a c 10", "hit a b 10");
            // Item 2 makes each 10 hit deal 15. a's two hits on enemy b total 30, while the hit on
            // teammate c and the hit with no attacker are left out, so 45 never appears.
            Assert.Contains("to c: Send1NetworkPeer1IntToClient Type=7 NetworkPeer1=a Int1=30", output);
            Assert.DoesNotContain("Int1=45", output);

            output = Server.Run("join d 4");
            Assert.Contains("to d: Send2StringToClient Type=3 String1=Your PlayerID: 4", output);
            // A late joiner gets its PlayerID line and then the totals so far, with no entry for
            // b, who dealt no damage.
            Assert.Contains("to d: Send1NetworkPeer1IntToClient Type=7 NetworkPeer1=a Int1=30", output);
            Assert.DoesNotContain("NetworkPeer1=b Int1=0", output);
        }

        [Fact]
        public void AShotFromOutOfFormationIsReversedAndOneFromFormationIsNot()
        {
            Config.Get().RLBAllyCount = 1;
            // With RLBAllyCount 1, c standing 10 units from a counts as formation, so the shot
            // stands.
            string output = Server.Run("move c 20 10", "move a 10 10", "shoot a b 30");
            Assert.Contains("a hit b for 30, health 70", output);
            Assert.DoesNotContain("out of formation", output);

            output = Server.Run("move c 100 100", "shoot a b 30");
            Assert.Contains("to a: Send2StringToClient Type=3 String1=You shot out of formation and your hit was reversed", output);
            Assert.Contains("to b: Send2StringToClient Type=3 String1=You were shot out of formation and got healed again", output);
            Assert.Equal(70, Server.AgentOf("b").Health);

            BasicCharacterObject character = MBObjectManager.Instance.GetObject<BasicCharacterObject>("battania_0_line");
            Agent bot = Mission.Current.SpawnAgent(new AgentBuildData(character).Team(Mission.Current.Teams.Defender).InitialPosition(new Vec3(500f, 500f)));
            // a is still out of formation and the bot stands alone, so hits in both directions are
            // undone and both stay at 100.
            Mission.Current.HitAgent(Server.AgentOf("a"), bot, 30, false, true);
            Mission.Current.HitAgent(bot, Server.AgentOf("a"), 30, false, true);
            Assert.Equal(100, bot.Health);
            Assert.Equal(100, Server.AgentOf("a").Health);

            // With AntiFooF off, the out-of-formation shot stands: 70 - 30 = 40.
            Config.Get().AntiFooF = false;
            Server.Run("shoot a b 30");
            Assert.Equal(40, Server.AgentOf("b").Health);
        }
    }
}

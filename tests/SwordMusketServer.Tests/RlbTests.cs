/*
 * Exercises the RLB mode's tickets, troop banners, captures, friendly-fire refunds, points and
 * troop assignment. StartWith spawns a and b, then each listed extra attacker after a 2 s tick;
 * the tests change a config value first, then issue host commands and check printed lines,
 * equipment, health or the side score that HasBanner and Score read.
 */
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// a and c attack, b defends; a and b spawn first and carry their troops' banners.
    /// </summary>
    public class RlbTests
    {
        public RlbTests()
        {
            Server.Start("RLB");
        }

        private static void StartWith(params string[] attackers)
        {
            Server.Run("join a 1", "join b 2", "team a attacker", "team b defender", "tick 2", "wield b 2");
            foreach (string attacker in attackers)
            {
                Server.Run("join " + attacker + " 3", "team " + attacker + " attacker", "tick 2");
            }
        }

        /// <summary>
        /// ExtraWeaponSlot is slot 4, the one the "drop a 4" commands empty.
        /// </summary>
        private static bool HasBanner(string handle) => !Server.AgentOf(handle).Equipment[EquipmentIndex.ExtraWeaponSlot].IsEmpty;

        private static int Score(BattleSideEnum side) =>
            Mission.Current.GetMissionBehavior<MissionScoreboardComponent>().GetSide(side).SideScore;

        [Fact]
        public void EachSpawnCostsATicketAndASideOutOfTicketsAndAgentsLoses()
        {
            Config.Get().RLBTickets = 2;
            StartWith("c");
            // With two tickets, the spawns of a and c use both, leaving the attacker score at 0.
            Assert.Equal(0, Score(BattleSideEnum.Attacker));

            Assert.Contains("c was killed by b", Server.Run("hit b c 70", "tick 30"));
            Assert.Null(Server.AgentOf("c"));
            // c stays dead with no tickets left, but the match goes on while a lives; killing a
            // then ends it for the defenders.
            Assert.Equal(Mission.State.Continuing, Mission.Current.CurrentState);

            Assert.Contains("Match ended. Winner: Defender", Server.Run("hit b a 70", "tick 1"));
        }

        [Fact]
        public void TheFirstOfATroopCarriesItsBannerAndTheOthersSpawnBesideHimOrWait()
        {
            StartWith("c");
            Assert.True(HasBanner("a"));
            Assert.False(HasBanner("c"));
            Assert.True(Server.AgentOf("c").Position.DistanceSquared(Server.AgentOf("a").Position) <= 25f);

            // c waits while a stands at 100,100 and while b stands 28 units from a at 12,12; only
            // with b 88 units away does c spawn, checked above to lie within 5 units of a.
            Server.Run("hit b c 70", "move a 100 100", "tick 25");
            Assert.Null(Server.AgentOf("c"));
            Server.Run("move a 12 12", "move b 12 40", "tick 2");
            Assert.Null(Server.AgentOf("c"));
            Server.Run("move b 12 100", "tick 2");
            Assert.NotNull(Server.AgentOf("c"));

            // With RLBAllyCount at 1, d standing 2 units from a at 100,100 is enough for c to
            // respawn, unlike the first wait there.
            Config.Get().RLBAllyCount = 1;
            Server.Run("join d 4", "team d attacker", "tick 2", "hit b c 70", "move a 100 100", "move d 100 102", "tick 25");
            Assert.NotNull(Server.AgentOf("c"));
        }

        [Fact]
        public void ADroppedBannerLiesForTheDespawnTimeAndAnOwnTeamPickerCarriesIt()
        {
            Config.Get().RLBDespawnTime = 3;
            StartWith("c");
            Assert.Contains("a dropped Banner as ground item 1", Server.Run("drop a 4"));
            // With a 3 s despawn time the banner is gone within the 5 s tick.
            Assert.Contains("Ground item 1 (Banner) removed", Server.Run("tick 5"));

            Server.Run("hit b c 70", "tick 25");
            // a no longer holds the troop banner, so c respawns carrying it; once a picks it back
            // up, c spawns beside a again.
            Assert.True(HasBanner("c"));
            Server.Run("drop c 4", "pickup a 2", "hit b c 70", "tick 25");
            Assert.True(Server.AgentOf("c").Position.DistanceSquared(Server.AgentOf("a").Position) <= 25f);

            ItemObject banner = MBObjectManager.Instance.GetObject<ItemObject>("Banner");
            int ofNoTroop = Mission.Current.AddItemToGround(new MissionWeapon(banner, null, null), new Vec3(12f, 12f)).Id;
            Server.Run("pickup c " + ofNoTroop);
            // A banner placed straight on the ground belongs to no troop, so c's pickup leaves it
            // in none of slots 0 to 4.
            Assert.DoesNotContain(Enumerable.Range(0, 5), slot => Server.AgentOf("c").Equipment[slot].Item == banner);
        }

        [Fact]
        public void ACarrierDropsHisBannerFromAnySlotWhenHeDies()
        {
            StartWith();
            // Dropping the musket and banner, then picking the banner up as ground item 2, leaves
            // a holding it outside the banner slot, yet death still drops it as the next ground
            // item.
            Server.Run("drop a 0", "drop a 4", "pickup a 2");

            Assert.Contains("a dropped Banner as ground item 3", Server.Run("hit b a 70"));
        }

        [Fact]
        public void AnEnemyHoldingABannerThroughTheCountdownCapturesItOnceAndTheTicketsStopAtZero()
        {
            Config.Get().RLBTickets = 3;
            Config.Get().RLBCaptureTime = 5;
            StartWith();
            // a's spawn leaves 2 of 3 tickets. b first holds the banner only 4 s, under the 5 s
            // capture time, and a's own-team hold doesn't count; only b's second hold of 6 s
            // captures.
            Server.Run("join s 3", "drop a 4", "pickup b 1", "tick 4", "drop b 3", "pickup a 3", "tick 10", "drop a 3", "pickup b 4");
            Assert.Equal(2, Score(BattleSideEnum.Attacker));

            string output = Server.Run("tick 6");
            Assert.Contains("to b: Send2StringToClient Type=3 String1=b captured an enemy flag for 5 tickets", output);
            Assert.Contains("to a: Send2StringToClient Type=3 String1=b captured an allied flag for 5 tickets", output);
            Assert.Contains("to s: Send2StringToClient Type=3 String1=b captured a flag for 5 tickets", output);
            // The capture is worth 5 tickets, but the score stops at 0 instead of reaching -3, and
            // each peer gets a text worded for its side.
            Assert.Equal(0, Score(BattleSideEnum.Attacker));
        }

        [Fact]
        public void ATeammatesHitOnABannerCarrierIsRefunded()
        {
            StartWith("c");
            Server.Run("wield c 2", "hit c a 20");
            // c's hit on banner carrier a is refunded, while a hit with no attacker still counts;
            // b's enemy hit and a's hit on c each take 30, and with RLBBlockFlagTK off c's hit
            // takes 30 as well.
            Assert.Equal(100, Server.AgentOf("a").Health);
            Mission.Current.HitAgent(null, Server.AgentOf("a"), 10, false, false);
            Assert.Equal(90, Server.AgentOf("a").Health);
            Server.Run("hit b a 20", "wield a 2", "hit a c 20");
            Assert.Equal(60, Server.AgentOf("a").Health);
            Assert.Equal(70, Server.AgentOf("c").Health);
            Config.Get().RLBBlockFlagTK = false;
            Server.Run("hit c a 20");
            Assert.Equal(30, Server.AgentOf("a").Health);
        }

        [Fact]
        public void PointsAndGoldFollowSpawnsKillsAndTeamChanges()
        {
            StartWith();
            string output = Server.Run("hit b a 70", "hit b a 70");
            Assert.Contains("to a: Send1NetworkPeer1IntToClient Type=2 NetworkPeer1=b Int1=0", output);

            output = Server.Run("join c 3");
            // A late joiner is sent every peer's points: a at -1 after dying, b at 0.
            Assert.Contains("to c: Send1NetworkPeer1IntToClient Type=2 NetworkPeer1=a Int1=-1", output);
            Assert.Contains("to c: Send1NetworkPeer1IntToClient Type=2 NetworkPeer1=b Int1=0", output);
            output = Server.Run("status");
            Assert.Contains("scoreboard Defender: name=b kill=1 death=0 score=0", output);
            Assert.Contains("scoreboard Attacker: name=a kill=0 death=1 score=-1", output);
            Assert.Contains("player a (a): team Attacker, class 0, gold 1400", output);

            // Switching team alone moves a's gold from 1400 to 1500.
            Assert.Contains("player a (a): team Defender, class 0, gold 1500", Server.Run("team a defender", "status"));
        }

        [Fact]
        public void AssignSetsTheTroopVariantSoThePlayerCarriesItsOwnBanner()
        {
            StartWith();
            Server.Run("join c 3", "team c attacker");
            // Variant 5 gives c a banner of its own at the next spawn; 0 and x are not taken and
            // show up as plain chat.
            Assert.Contains("to c: Send2StringToClient Type=3 String1=You set your troopVariant to: 5", Server.Run("chat c -assign 5"));
            Server.Run("tick 2");
            Assert.True(HasBanner("c"));
            Assert.Contains("c: -assign 0", Server.Run("chat c -assign 0"));
            Assert.Contains("c: -assign x", Server.Run("chat c -assign x"));
        }
    }
}

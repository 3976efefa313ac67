/*
 * Checks the RLB hotkeys and module messages: players press numbered keys with the key command,
 * the server answers with typed messages printed as "to peer: ..." lines, and tests read those
 * lines, the status line or the agents' equipment. Some tests bypass the command layer and hand
 * messages straight to GameNetwork, flip a peer's synchronized flag or the client flag, or push
 * every message type through CrossWire.
 */
using System;
using System.Linq;
using SwordMusketCommon.Transmission.Messages.Client;
using SwordMusketCommon.Transmission.Messages.Server;
using SwordMusketServer.RLB;
using SwordMusketServer.Transmission;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Network.Messages;
using Xunit;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// a and c attack with a musket in hand, spawned at 1 s; it is 2 s now. s is a spectator
    /// without an agent.
    /// </summary>
    public class HotkeyTests
    {
        public HotkeyTests()
        {
            Server.Start("RLB");
            Server.Run("join a 1", "join c 3", "join s 2", "team a attacker", "team c attacker", "tick 2");
        }

        [Fact]
        public void EveryClientIsSentEachHotkeyOnceSynchronized()
        {
            string output = Server.Run("join d 4");

            // A new peer must get exactly one type-1 message per hotkey, with values 1, 2 and 3 in
            // that order; the filter keeps only d's lines and cuts out each Int1 field.
            Assert.Equal(new[] { "1", "2", "3" }, output.Split('\n').Where(line => line.StartsWith("to d: Send1IntToClient Type=1 "))
                .Select(line => line.Trim().Split("Int1=")[1]));
        }

        [Fact]
        public void TheVoiceKeySendsTheAgentsVoiceLineToAllAtMostOncePer15Seconds()
        {
            // The clock is at 2 s and a spawned at 1 s, so 13.9 s more is 14.9 s after spawning
            // and the key is ignored; 0.1 s more reaches 15 s and the line goes to every peer,
            // spectator s included. Repeating the 14.9 and 0.1 split shows the wait restarts from
            // the last voice line.
            Assert.DoesNotContain("Type=4", Server.Run("tick 13.9", "key a 1"));
            string output = Server.Run("tick 0.1", "key a 1");
            Assert.Contains("to s: Send1Agent1IntToClient Type=4 Agent1=a Int1=", output);
            Assert.Contains("to a: Send1Agent1IntToClient Type=4 Agent1=a Int1=", output);
            Assert.DoesNotContain("Type=4", Server.Run("tick 14.9", "key a 1"));
            Assert.Contains("Type=4 Agent1=a", Server.Run("tick 0.1", "key a 1"));
        }

        [Fact]
        public void TheSurrenderKeyTellsAllAtMostOncePer5Seconds()
        {
            // Same timing with a 5 s gap: 2 + 3.9 s is 4.9 s after the 1 s spawn, too early, and
            // 0.1 s later the key is allowed.
            Assert.DoesNotContain("Type=5", Server.Run("tick 3.9", "key a 2"));
            Assert.Contains("to s: Send1Agent1IntToClient Type=5 Agent1=a Int1=1", Server.Run("tick 0.1", "key a 2"));
            Assert.DoesNotContain("Type=5", Server.Run("tick 4.9", "key a 2"));
            Assert.Contains("Type=5 Agent1=a Int1=1", Server.Run("tick 0.1", "key a 2"));
        }

        [Fact]
        public void TheBayonetKeyFixesAndUnfixesTheListedMusketOnly()
        {
            Assert.Contains("to s: Send1Agent1IntToClient Type=6 Agent1=a Int1=1", Server.Run("key a 3"));
            Assert.Contains("items 0:Musket_Bayonet 1:Bandage 2:Sword 4:Banner, wields 0", Server.Run("status"));
            Assert.Contains("to s: Send1Agent1IntToClient Type=6 Agent1=a Int1=0", Server.Run("key a 3"));
            Assert.Equal("Musket", Server.AgentOf("a").Equipment[0].Item.StringId);

            // With the sword in hand the key sends nothing and leaves the sword alone, and s, who
            // has no agent, gets no answer either.
            Assert.DoesNotContain("Type=6", Server.Run("wield a 2", "key a 3", "key s 3"));
            Assert.Equal("Sword", Server.AgentOf("a").Equipment[2].Item.StringId);
        }

        [Fact]
        public void AHotkeyFromAnUnsynchronizedPeerOrOfAnotherShapeIsDropped()
        {
            NetworkCommunicator a = Server.Host.Players["a"];
            // Each message is off in one way: two ints instead of one, the surrender event type,
            // or a peer marked unsynchronized; had any been taken as the bayonet key, slot 0 would
            // no longer hold a plain Musket.
            GameNetwork.HandleClientMessage(a, new Send2IntToServer(TransmissionUtils.EventType_ServerHotkey, 3, 0));
            GameNetwork.HandleClientMessage(a, new Send1IntToServer(TransmissionUtils.Surrender, 3));
            a.IsSynchronized = false;
            GameNetwork.HandleClientMessage(a, new Send1IntToServer(TransmissionUtils.EventType_ServerHotkey, 3));
            a.IsSynchronized = true;

            Assert.Equal("Musket", Server.AgentOf("a").Equipment[0].Item.StringId);
        }

        [Fact]
        public void OnAClientThePointsMessageSetsThatPeersPoints()
        {
            NetworkCommunicator c = Server.Host.Players["c"];
            // The finally block restores server mode so later tests in the same process still run
            // as the server.
            GameNetwork.IsClient = true;
            TransmissionManager.AddListener();
            try
            {
                TransmissionUtils.sendMessageToClient(Server.Host.Players["a"], TransmissionUtils.RLBPointsUpdateMessage, c, 42);
            }
            finally
            {
                TransmissionManager.RemoveListener();
                GameNetwork.IsClient = false;
            }

            Assert.Equal(42, c.GetComponent<RLBMissionRepresentative>().Points);
        }

        [Fact]
        public void EveryModuleMessageCarriesEachFieldAcrossTheWire()
        {
            Server.Run("drop a 4");
            object[] values = { 7, "text", Server.AgentOf("a"), Mission.Current.MissionObjects[0], Server.Host.Players["c"] };
            foreach (Type type in typeof(Send1IntToServer).Assembly.GetTypes().Where(type => type.Name.StartsWith("Send")))
            {
                var parameters = type.GetConstructors().Single().GetParameters();
                // Each int parameter gets 10 plus its position so int fields can't be swapped
                // unnoticed; any other parameter takes the first sample value of a matching type.
                object[] arguments = parameters.Select((parameter, i) => parameter.ParameterType == typeof(int) ? 10 + i
                    : values.First(value => parameter.ParameterType.IsInstanceOfType(value))).ToArray();
                GameNetworkMessage received = ((GameNetworkMessage)Activator.CreateInstance(type, arguments)).CrossWire();

                // Relies on the properties coming back in the same order as the constructor's
                // parameters.
                Assert.Equal(arguments, type.GetProperties().Select(property => property.GetValue(received)));
            }
        }
    }
}

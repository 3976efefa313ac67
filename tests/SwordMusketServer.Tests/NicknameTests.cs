/*
 * Runs a NicknameService on a free loopback port, publishes its URL through SM_API_URL and turns
 * nicknames on, then checks that a joining player's shown name follows what the service returns.
 * The port comes from briefly binding port 0 and reading what the system assigned. Dispose stops
 * the service and clears the variable again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NicknameApi;
using Xunit;

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// The nickname service's replacement runs on a free loopback port that the setting points at.
    /// </summary>
    public sealed class NicknameTests : IDisposable
    {
        private readonly NicknameService _service;

        public NicknameTests()
        {
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/nickname";
            freePort.Stop();
            Environment.SetEnvironmentVariable("SM_API_URL", url);
            _service = new NicknameService(url, new Dictionary<string, string> { ["76561198000000001"] = "Bob the Brave" });
            Server.Start("RLB");
            // Server.Start turns nicknames off, so this has to come after it.
            Config.Get().UseNicknames = true;
        }

        public void Dispose()
        {
            _service.Dispose();
            Environment.SetEnvironmentVariable("SM_API_URL", null);
        }

        [Fact]
        public void AJoiningPlayerTakesTheNicknameTheServiceKnows()
        {
            string output = Server.Run("join a 76561198000000001", "chat a hello", "status");

            Assert.Contains("Bob the Brave: hello", output);
            Assert.Contains("player a (Bob the Brave)", output);
        }

        [Fact]
        public void APlayerKeepsThePlatformNameWhenTheServiceDoesNotRenameIt()
        {
            // The three joins cover an id the service doesn't know, nicknames switched off, and
            // the service stopped; each player keeps the platform name.
            Assert.Contains("player a (a)", Server.Run("join a 5", "status"));
            Config.Get().UseNicknames = false;
            Assert.Contains("player b (b)", Server.Run("join b 76561198000000001", "status"));
            Config.Get().UseNicknames = true;
            _service.Dispose();
            Assert.Contains("player c (c)", Server.Run("join c 76561198000000001", "status"));
        }
    }
}

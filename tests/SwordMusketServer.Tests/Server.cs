using System;
using System.IO;
using DedicatedServer;
using SwordMusketServer;
using TaleWorlds.MountAndBlade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwordMusketServer.Tests
{
    /// <summary>
    /// The module is loaded once a test run, by the host, from this test's output folder; each
    /// test starts its game mode anew with default settings, but for nicknames, which only the
    /// nickname tests ask for.
    /// </summary>
    public static class Server
    {
        private static readonly Lazy<Host> LoadedHost = new Lazy<Host>(() => Host.Load(AppContext.BaseDirectory));

        public static Host Host => LoadedHost.Value;

        public static void Start(string mode, string culture1 = "vlandia", string culture2 = "battania")
        {
            _ = Host;
            Config.LoadDefaults();
            Config.Get().UseNicknames = false;
            Run(() => Host.StartMission(mode, culture1, culture2));
        }

        public static Agent AgentOf(string handle) => Host.Players[handle].ControlledAgent;

        /// <summary>
        /// Runs the commands and returns what the host printed.
        /// </summary>
        public static string Run(params string[] commands) => Run(() => Array.ForEach(commands, Host.Execute));

        private static string Run(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}

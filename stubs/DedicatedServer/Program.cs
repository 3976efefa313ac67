// Stand-in for the game's dedicated server: loads the module from its build folder, starts the
// game mode named on the command line, then runs one command a line from standard input.
using System;
using System.Linq;
using System.Reflection;
using DedicatedServer;

if (args.Length != 1 && args.Length != 3)
{
    Console.WriteLine("usage: DedicatedServer MODE [CULTURE1 CULTURE2]");
    return 2;
}
string moduleFolder = Assembly.GetEntryAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().First(attribute => attribute.Key == "ModuleFolder").Value;
Host host = Host.Load(moduleFolder);
host.StartMission(args[0], args.Length == 3 ? args[1] : "vlandia", args.Length == 3 ? args[2] : "battania");
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    host.Execute(line);
}
return 0;

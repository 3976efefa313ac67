// Stand-in for the nickname web service: serves the registrations of a JSON file (steam id ->
// nickname) at the address of the setting SM_API_URL, by default the module's loopback address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using NicknameApi;

string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "registrations.json");
string url = Environment.GetEnvironmentVariable("SM_API_URL") ?? "http://127.0.0.1:5080/nickname";
Dictionary<string, string> nicknames = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
using NicknameService service = new NicknameService(url, nicknames);
Console.WriteLine("Serving " + nicknames.Count + " nicknames from " + file + " at " + url + "; press Enter or end the input to stop.");
Console.ReadLine();

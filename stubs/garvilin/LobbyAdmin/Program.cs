// Stand-in for the lobby's elevated port helper (another program): /openport "name" "file" "name" "port" adds a rule, /closeport "file" "port" removes it, in firewall-rules.txt beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Program
{
	static int Main(string[] args)
	{
		string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall-rules.txt");
		var rules = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "/openport" && i + 4 < args.Length) {
				rules.Add(args[i + 2] + "\t" + args[i + 4] + "\t" + args[i + 1]);
				i += 4;
			} else if (args[i] == "/closeport" && i + 2 < args.Length) {
				string prefix = args[i + 1] + "\t" + args[i + 2] + "\t";
				rules.RemoveAll(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
				i += 2;
			} else {
				Console.Error.WriteLine("LobbyAdmin: unknown argument " + args[i]);
				return 1;
			}
		}
		File.WriteAllLines(path, rules.Distinct());
		return 0;
	}
}

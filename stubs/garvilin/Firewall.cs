// Stand-in for the Windows Firewall (a host service, not rebuilt): reads the rules the LobbyAdmin stand-in keeps in firewall-rules.txt beside the program.
using System;
using System.IO;
using System.Linq;

namespace com.garvilin.Common.Net
{
	public class Firewall
	{
		public static string RulesPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall-rules.txt"); }
		}

		/// <summary>
		/// The name of the rule that opens port for the program file, or null when there is none.
		/// A rule line is: file TAB port TAB name.
		/// </summary>
		public string IsOpen(string exePath, string port)
		{
			if (!File.Exists(RulesPath)) {
				return null;
			}
			string file = Path.GetFileName(exePath);
			return File.ReadAllLines(RulesPath).Select(x => x.Split('\t'))
				.Where(x => x.Length == 3 && x[0].Equals(file, StringComparison.OrdinalIgnoreCase) && x[1] == port)
				.Select(x => x[2]).FirstOrDefault();
		}
	}
}

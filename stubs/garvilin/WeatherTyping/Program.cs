// Stand-in for the typing game WeatherTyping.exe (another program): holds the "WeatherTyping" mutex, shows how it was started (/host or /connect "addr", /user, /color) and runs until Enter is pressed.
using System;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		using (var mutex = new Mutex(true, "WeatherTyping")) {
			Console.WriteLine("WeatherTyping stand-in: " + string.Join(" ", args));
			Console.WriteLine("Press Enter to end the game.");
			Console.ReadLine();
		}
	}
}

// Stand-in for the WPF lobby LobbySD.exe (006), which cannot run here: it notes its start in lobby-started.txt beside itself.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lobby-started.txt");
        File.WriteAllText(path, "LobbySD stand-in started " + DateTime.Now.ToString("s") + Environment.NewLine);
        Console.WriteLine("LobbySD stand-in started; see " + path);
    }
}

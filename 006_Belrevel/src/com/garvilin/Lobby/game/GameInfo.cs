using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using com.garvilin.Common.Resource;

namespace com.garvilin.Lobby.game
{
	/// <summary>
	/// The game the lobby launches (WeatherTyping.exe beside the lobby) and what the lobby tells
	/// others about the player: the game's major version and the chosen level.
	/// </summary>
	public class GameInfo
	{
		private static GameInfo _instance = new GameInfo();
		public static GameInfo Instance { get { return _instance; } }

		public string AppName { get { return "WeatherTyping"; } }
		public string FileName { get { return "WeatherTyping.exe"; } }
		public int Port { get { return 56730; } }
		public int Version { get; private set; }
		public string PlayerInfo { get; private set; }

		public Task Update(LobbyConfig config)
		{
			return Task.Run(() => {
				string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), FileName);
				Version = System.IO.File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileMajorPart : 0;
				string level = config.LevelName == "" && config.LevelAuthor == "" ? ResourceManager.Instance.GetString("OptionLevelAuto") : config.LevelAuthor + ":" + config.LevelName;
				PlayerInfo = ResourceManager.Instance.GetString("InputMethodLevelPrefix") + level;
			});
		}
	}
}

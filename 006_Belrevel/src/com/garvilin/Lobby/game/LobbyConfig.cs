using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using com.garvilin.Common.IO;
using com.garvilin.Common.Log;
using com.garvilin.Common.Primitive;
using com.garvilin.Common.Resource;
using com.garvilin.WeatherTyping.model;

namespace com.garvilin.Lobby.game
{
	/// <summary>
	/// The lobby's settings, kept as XML in the file named by the ConfigFile resource in
	/// PathManager.GetWritePath(). LobbyHost is the Internet lobby server.
	/// </summary>
	public class LobbyConfig
	{
		public enum OpenPortMode
		{
			NotOpen = 0,
			Keep = 1,
			Disable,
		}

		private static LobbyConfig _instance = new LobbyConfig();
		public static LobbyConfig Instance { get { return _instance; } }

		public string ConnectMethod { get; set; } = "Internet";
		public string LobbyHost { get; set; } = "127.0.0.1";
		public string LevelName { get; set; } = "";
		public string LevelAuthor { get; set; } = "";
		public string PlayerName { get; set; } = ResourceManager.Instance.GetString("ConfigPlayerNameDefault");
		public string PlayerPassword { get; set; } = "";
		public string PlayerPasswordConfirm { get; set; } = "";
		public string PlayerLink { get; set; } = "";
		public string Language { get; set; } = ResourceManager.Instance.GetString("PreferenceLanguageJapanese");
		public Color PlayerColor { get; set; } = new Color(0, 0, 0);
		public int IdleTime { get; set; } = 0;
		public bool SaveLobbyLog { get; set; } = true;
		public OpenPortMode OpenPort { get; set; } = OpenPortMode.NotOpen;
		// Null until read, so a read file's lists replace the defaults instead of adding to them.
		public List<Status> Statuses { get; set; }
		public List<string> Keywords { get; set; }
		public List<string> Ignores { get; set; }
		public SplitterSizes SizeManager { get; set; } = new SplitterSizes();

		private static string FilePath
		{
			get { return Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("ConfigFile")); }
		}

		/// <summary>
		/// A missing or unreadable file leaves the defaults.
		/// </summary>
		public void ReadConfig()
		{
			try {
				if (System.IO.File.Exists(FilePath)) {
					using (var stream = System.IO.File.OpenRead(FilePath)) {
						_instance = (LobbyConfig)new XmlSerializer(typeof(LobbyConfig)).Deserialize(stream);
					}
				}
			} catch (Exception e) {
				LogWriter.Instance.Out("LobbyConfig: read failed: " + e.Message, LogWriter.LogLevel.ERROR);
			}
			var config = _instance;
			if (config.Statuses == null) {
				config.Statuses = new List<Status>() { new Status() { Label = ResourceManager.Instance.GetString("StatusAway"), IsDefault = true } };
			}
			config.Keywords = config.Keywords ?? new List<string>();
			config.Ignores = config.Ignores ?? new List<string>();
		}

		public void WriteConfig()
		{
			try {
				Folder.Create(PathManager.GetWritePath());
				using (var stream = System.IO.File.Create(FilePath)) {
					new XmlSerializer(typeof(LobbyConfig)).Serialize(stream, this);
				}
			} catch (Exception e) {
				LogWriter.Instance.Out("LobbyConfig: write failed: " + e.Message, LogWriter.LogLevel.ERROR);
			}
		}

		/// <summary>
		/// The column widths of named grids, so a moved splitter stays where it was left. Fixed and
		/// star columns come back as stars in the saved proportion; auto columns are left alone.
		/// </summary>
		public class SplitterSizes
		{
			public List<Splitter> Splitters { get; set; } = new List<Splitter>();

			public class Splitter
			{
				public string Name { get; set; }
				public List<double> Widths { get; set; } = new List<double>();
			}

			public void SplitterInit(Grid grid)
			{
				var saved = Splitters.FirstOrDefault(x => x.Name == grid.Name);
				if (saved == null || saved.Widths.Count != grid.ColumnDefinitions.Count) {
					return;
				}
				for (int i = 0; i < saved.Widths.Count; i++) {
					if (!grid.ColumnDefinitions[i].Width.IsAuto && saved.Widths[i] > 0) {
						grid.ColumnDefinitions[i].Width = new GridLength(saved.Widths[i], GridUnitType.Star);
					}
				}
			}

			public void SplitterUpdate(Grid grid)
			{
				var saved = Splitters.FirstOrDefault(x => x.Name == grid.Name);
				if (saved == null) {
					saved = new Splitter() { Name = grid.Name };
					Splitters.Add(saved);
				}
				saved.Widths = grid.ColumnDefinitions.Select(x => x.ActualWidth).ToList();
			}
		}
	}
}

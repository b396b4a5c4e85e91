// Stand-in for the WeatherTyping game's shared library (com.garvilin.CommonWT, com.garvilin.WeatherTyping): statuses and the input methods (levels) found as files in the game's input-method folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace com.garvilin.CommonWT
{
	public class CommonWT
	{
		/// <summary>
		/// The library keeps no state of its own to set up.
		/// </summary>
		public static void Init()
		{
		}
	}
}

namespace com.garvilin.WeatherTyping.model
{
	public class Status
	{
		public string Label { get; set; }
		public bool IsDefault { get; set; }
	}
}

namespace com.garvilin.WeatherTyping.model.input
{
	public class InputMethod
	{
		public string Name { get; set; }
		public string Author { get; set; }
		public int Version { get; set; }
	}

	public class InputMethodFactory
	{
		/// <summary>
		/// One input method per "Author_Name_Version.im" file in the InputMethod folder beside the
		/// program; a name without the author and version parts has an empty author and version 0.
		/// </summary>
		public static IEnumerable<InputMethod> InputMethods
		{
			get {
				string dir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "InputMethod");
				if (!Directory.Exists(dir)) {
					return new InputMethod[0];
				}
				return Directory.GetFiles(dir, "*.im").Select(file => {
					string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
					int version;
					if (parts.Length == 3 && int.TryParse(parts[2], out version)) {
						return new InputMethod() { Author = parts[0], Name = parts[1], Version = version };
					}
					return new InputMethod() { Author = "", Name = Path.GetFileNameWithoutExtension(file), Version = 0 };
				}).ToList();
			}
		}
	}
}

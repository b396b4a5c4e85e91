using System;
using System.IO;
using System.Text;

namespace com.garvilin.Common.IO
{
	/// <summary>
	/// The folder the program writes its config, logs and extracted files to: garvilin\Lobby
	/// under the user's local application data.
	/// </summary>
	public class PathManager
	{
		public static string GetWritePath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "garvilin", "Lobby");
		}
	}

	public class Folder
	{
		private string _path;
		public Folder(string path)
		{
			_path = path;
		}
		public bool IsExist()
		{
			return Directory.Exists(_path);
		}
		public static void Create(string path)
		{
			Directory.CreateDirectory(path);
		}
	}

	public class File
	{
		private string _path;
		public File(string path)
		{
			_path = path;
		}
		/// <summary>
		/// A UTF-8 writer on the file, appending or overwriting.
		/// </summary>
		public StreamWriter GetOutputWriter(bool append)
		{
			return new StreamWriter(_path, append, new UTF8Encoding(false));
		}
	}
}

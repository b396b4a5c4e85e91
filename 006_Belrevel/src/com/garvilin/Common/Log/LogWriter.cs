using System;
using System.IO;
using System.Text;

namespace com.garvilin.Common.Log
{
	/// <summary>
	/// Writes lines at or above Level. The base class writes to the console; until the program
	/// sets Instance, that is where the lines go.
	/// </summary>
	public class LogWriter
	{
		public enum LogLevel
		{
			DEBUG,
			INFO,
			WARN,
			ERROR,
		}
		private static LogWriter _instance = new LogWriter();
		public static LogWriter Instance
		{
			get { return _instance; }
			set { _instance = value; }
		}
		public LogLevel Level { get; set; } = LogLevel.ERROR;

		public void Out(string message, LogLevel level)
		{
			if (level < Level) {
				return;
			}
			string line = string.Format("{0:yyyy/MM/dd HH:mm:ss} [{1}] {2}", DateTime.Now, level, message);
			lock (this) {
				Write(line);
			}
		}
		public void StackTrace(Exception e)
		{
			Out(e.ToString(), LogLevel.ERROR);
		}
		protected virtual void Write(string line)
		{
			Console.Error.WriteLine(line);
		}
	}

	/// <summary>
	/// Appends each line to one UTF-8 file, creating its folder. A line that cannot be written is
	/// dropped.
	/// </summary>
	public class LogWriterFile : LogWriter
	{
		private string _path;
		public LogWriterFile(string path)
		{
			_path = path;
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
		}
		protected override void Write(string line)
		{
			try {
				System.IO.File.AppendAllText(_path, line + Environment.NewLine, Encoding.UTF8);
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
		}
	}
}

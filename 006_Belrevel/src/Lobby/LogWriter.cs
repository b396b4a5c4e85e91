/*
 * Appends a time-stamped line to a per-day log file next to the assembly, opening and closing the
 * file on every call.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;


namespace Lobby
{
	/// <summary>
	/// LogWriter の概要の説明です。
	/// </summary>
	public class LogWriter
	{
		public LogWriter()
		{
		}

		/// <summary>
		/// ログに出力する
		/// </summary>
		/// <param name="message">メッセージ</param>
		public void Out(string message)
		{
			string binPath = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
			string dirName = Path.GetDirectoryName(binPath);

			DateTime now = System.DateTime.Now;
			// The file name is the four-digit year followed by the two-digit month and day. Each
			// day gets its own file, and the first call after midnight starts a new one.
			string fileName = String.Format("{0:D4}{1:D2}{2:D2}.log",
				now.Year, now.Month, now.Day);
			fileName = Path.Combine(dirName, fileName);

			try
			{
				lock(this)
				{
					// The file is opened in append mode with Shift_JIS. The lock serializes writes
					// only among callers that share this instance, and only IOException is
					// swallowed.
					StreamWriter sw = new StreamWriter(fileName, true, Encoding.GetEncoding("shift_jis"));
					string write = String.Format("{0:D2}:{1:D2}:{2:D2} ",
						now.Hour, now.Minute, now.Second);
					sw.WriteLine(write + message);
					sw.Close();
				}
			}
			catch (IOException)
			{
			}
		}
	}
}

/*
 * Filters log lines by a minimum level and appends each line that passes to a single file, stamped
 * with local time and the level's name. Init must run first: until then Write drops every line,
 * whatever its level.
 */
using System;
using System.IO;

namespace AimoFX
{
	/// <summary>
	/// Writes log lines at or above the level given to Init into a file, from any thread
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Write compares levels with &gt;=, so this order sets the severity. A minimum of Info
		/// keeps Info, Message and Error.
		/// </summary>
		public enum Level
		{
			Verbose,
			Debug,
			Info,
			Message,
			Error
		}

		private static readonly object sync = new object();
		private static string file;
		private static Level minimumLevel;

		public static bool Initialized { get; private set; }

		public static void Init(string fileName, Level level)
		{
			lock (sync)
			{
				file = fileName;
				minimumLevel = level;
				Initialized = true;
			}
		}

		public static void Write(Level level, string format, params object[] args)
		{
			if (Initialized && level >= minimumLevel)
				Append(level, string.Format(format, args));
		}

		public static void Write(Level level, Exception e)
		{
			Write(level, "{0}", e);
		}

		private static void Append(Level level, string message)
		{
			lock (sync)
			{
				File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
			}
		}
	}
}

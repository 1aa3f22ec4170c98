/*
 * Prefixes a message with the local time and forwards it to SerilogHelper at the given log level,
 * with the console foreground colour set to red during the call and restored afterwards.
 */
using CRSL.Helper.Artifacts;
using System;
using System.IO;

namespace CRSL.Helper
{
	public static class ExtensionHelpers
	{
		public static void WriteLineWithTimestamp(this TextWriter writer, string message, SerilogLogTypes logType)
		{
			var prevColor = Console.ForegroundColor;
			Console.ForegroundColor = ConsoleColor.Red;
			var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			var prefixedMessage = $"[{timestamp}] {message}";
			SerilogHelper.LogSerilogData(logType, prefixedMessage);
			Console.ForegroundColor = prevColor;
		}
	}
}

/*
 * Prepares files and directories on disk and logs each outcome through WriteLineWithTimestamp;
 * neither method catches exceptions, so I/O failures reach the caller.
 */
using CRSL.Helper.Artifacts;
using System;
using System.IO;

namespace CRSL.Helper
{
	public static class FileHandler
	{
		public static void EnsureFileExists(string filePath)
		{
			ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"EnsureFileExists {filePath}", SerilogLogTypes.Debug);
			// An existing file is left untouched; otherwise an empty file is created and its
			// stream disposed at once, so no handle stays open.
			if (File.Exists(filePath))
			{
				ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"File exists at: {filePath}", SerilogLogTypes.Information);
			}
			else
			{
				// Create the file if it does not exist
				File.Create(filePath).Dispose();
				ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"File created at: {filePath}", SerilogLogTypes.Information);
			}
		}

		/// <summary>
		/// When deleteIfExists is true, an existing directory is removed recursively and not
		/// recreated, so it is gone afterwards; when false, it is kept as it is. A missing
		/// directory is created in either case.
		/// </summary>
		public static void HandleDirectory(string directoryPath, bool deleteIfExists)
		{
			if (Directory.Exists(directoryPath))
			{
				ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"Directory exists at: {directoryPath}", SerilogLogTypes.Information);
				if (deleteIfExists)
				{
					// Delete the directory and its contents if it exists
					Directory.Delete(directoryPath, true);
					ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"Directory deleted: {directoryPath}", SerilogLogTypes.Information);
				}
				else
				{
					ExtensionHelpers.WriteLineWithTimestamp(Console.Out, "Directory was not deleted.", SerilogLogTypes.Information);
				}
			}
			else
			{
				// Create the directory if it does not exist
				Directory.CreateDirectory(directoryPath);
				ExtensionHelpers.WriteLineWithTimestamp(Console.Out, $"Directory created at: {directoryPath}", SerilogLogTypes.Information);
			}
		}
	}
}

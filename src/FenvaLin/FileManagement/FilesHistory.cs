/*
 * Keeps a record of cached files, keyed by file name, in a binary file in FileManager's cache
 * directory. The constructor loads it, and each AddFileEntry rewrites the whole file, so memory
 * and disk stay in step. The file holds a header, a count, and then for each entry the name, a
 * has-time flag, the time and the size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FenvaLin.FileManagement
{
	/// <summary>
	/// Represents a history file for all the downloaded and fetched
	/// generic files.
	/// </summary>
	public class FilesHistory
	{
		private const string historyFileName = "FilesHistory.dat";
		private const int historyFileHeader = 0x46484631;
		private Dictionary<string, FileHistoryEntry> history;

		public FilesHistory()
		{
			LoadHistoryFile();
		}

		public void LoadHistoryFile()
		{
			history = new Dictionary<string, FileHistoryEntry>();

			if (File.Exists(FileManager.FilePath + historyFileName))
			{
				FileStream file = File.Open(FileManager.FilePath + historyFileName, FileMode.Open);

				try
				{
					BinaryReader reader = new BinaryReader(file);

					// A wrong header leaves the history empty without an error.
					if (reader.ReadInt32() == historyFileHeader)
					{
						int count = reader.ReadInt32();

						for (int i = 0; i < count; i++)
						{
							var entry = new FileHistoryEntry();
							entry.fileName = reader.ReadString();
							bool hasCreationTime = reader.ReadBoolean();
							long creationTime = reader.ReadInt64();
							// The time is always read, even when the flag is false, because the
							// writer always writes eight bytes there.
							entry.fileCreationTime = hasCreationTime ? DateTime.FromBinary(creationTime) : (DateTime?)null;
							entry.fileSize = reader.ReadInt64();

							// A repeated name keeps the later record.
							history[entry.fileName] = entry;
						}
					}
				}
				catch (Exception)
				{
					// Any read failure, such as a truncated file, discards the entries already
					// read, so the history restarts empty.
					history = new Dictionary<string, FileHistoryEntry>();
				}
				finally
				{
					file.Close();
				}
			}
		}

		public void SaveHistoryFile()
		{
			FileStream file = File.Create(FileManager.FilePath + historyFileName);
			BinaryWriter writer = new BinaryWriter(file);

			writer.Write(historyFileHeader);
			writer.Write(history.Count);

			foreach (var entry in history.Values)
			{
				// A null name is written as empty, so the reader never meets a missing string.
				writer.Write(entry.fileName ?? string.Empty);
				writer.Write(entry.fileCreationTime.HasValue);
				// Writes 0 when there is no time, which keeps the record layout fixed for the
				// reader.
				writer.Write(entry.fileCreationTime.HasValue ? entry.fileCreationTime.Value.ToBinary() : 0L);
				writer.Write(entry.fileSize);
			}

			writer.Flush();
			file.Close();
		}

		public void AddFileEntry(FileHistoryEntry fileHistory)
		{
			history[fileHistory.fileName] = fileHistory;

			SaveHistoryFile();
		}

		public FileHistoryEntry GetFileEntry(string fileName)
		{
			if (history.ContainsKey(fileName))
			{
				return history[fileName];
			}

			return null;
		}
	}
}

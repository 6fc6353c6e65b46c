using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace FenvaLin.FileManagement
{
	/// <summary>
	/// Represents a history entry for a specific file. The file can be
	/// loaded, saved and listed in the file history for updates.
	/// </summary>
    [Serializable]
	public class FileHistoryEntry
	{
		public DateTime? fileCreationTime;
		public string fileName;
        public long fileSize;
	}

    public class FileManager : Singleton<FileManager>
    {

        private FilesHistory filesHistoryFile;

        public static String FilePath
        {
            get
            {
				// Files live in the OS temporary cache, which the system may clear; LoadFile
				// handles a missing file by restarting loading.
				return Application.temporaryCachePath + Path.DirectorySeparatorChar;
            }
        }

		protected void Awake()
		{
			filesHistoryFile = new FilesHistory();
		}

		// Saving

		public void SaveFile(string fileName, DateTime? fileDate, byte[] bytes, bool iCloudBackup = true)
		{
			// Creating a new file history entry and saving it to a history file
			var fileHistory = new FileHistoryEntry
			{
                fileName = fileName,
				fileCreationTime = fileDate,
				fileSize = bytes.LongLength
			};

			// The history entry is written before the file, so a failed write leaves an entry for
			// a missing or old file.
			filesHistoryFile.AddFileEntry(fileHistory);

			// Saving the actual file
			var fileFullPath = FilePath + fileName;

			File.WriteAllBytes(fileFullPath, bytes);
		}

        /// <summary>
        /// Appends downloaded chunks starting at offset and returns the new end offset, which is
        /// the next offset to pass; history is recorded only once the download is complete.
        /// </summary>
        public long SaveStreamedFile(string fileName, DateTime? fileDate, List<byte[]> bytesList, long offset, bool isDownloadComplete)
        {
            Debug.LogError("Enable Device.SetNoBackupFlag when file is saved! - Apple Rejection 2016-07-01");

            var fileStream = File.Open(FilePath + fileName, FileMode.Append);
            // saved bytes discrepancy with our offset - most probably exc. on upload
            if (offset < fileStream.Length)
            {
                fileStream.Close();
                fileStream = File.Open(FilePath + fileName, FileMode.Open);
                fileStream.SetLength(offset);
            }

            // When offset is beyond the file end, the write starts past the end and the gap is
            // filled with zero bytes.
            fileStream.Position = offset;

            if (bytesList != null)
            {
                foreach (byte[] bytes in bytesList)
                {
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Position = fileStream.Length;
                }
            }

            // For a complete download the final position is the file size recorded in history.
            offset = fileStream.Position; // just saved that whole downloaded data part to disk

            fileStream.Close();

            if (isDownloadComplete)
            {
                // Creating a new file history entry and saving it to a history file
                var fileHistory = new FileHistoryEntry
                {
                    fileName = fileName,
                    fileCreationTime = fileDate,
                    fileSize = offset 
                };

                filesHistoryFile.AddFileEntry(fileHistory);
            }

            return offset;
        }
    // deprecated
    public void SaveStreamedFile(string fileName, DateTime? fileDate, byte[] bytes, long offset)
    {
        var fileStream = File.Open(FilePath + fileName, FileMode.Append);

        fileStream.Position = offset;
        fileStream.Write(bytes, 0, bytes.Length);
        fileStream.Close();

    }
    

    /// <summary>
    /// Reads all bytes from the file.
    /// </summary>
    /// <returns>The requested file as bytes.</returns>
    /// <param name="fileName">The file name.</param>
    public byte[] LoadFile(string fileName)
    {
        if (FileExists(fileName))
        {
            // Loading the actual file
            var fileFullPath = FilePath + fileName;

            var fileBytes = File.ReadAllBytes(fileFullPath);

            return fileBytes;

        } else
        {

            // A missing file is taken as a cleared cache; loading restarts and the caller receives
            // null.
            Debug.LogError("[FileManager] File: " + fileName + " does not exists! - Assuming game cache removed. Restarting loading without skipping cached files.");
            Helpers.RestartLoadingWithoughSkippingCachedFiles();
            return null;
        }
    }

    /// <summary>
    /// Deletes a file on disk.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    /// <returns>True or false whether the deletion was successful or now.</returns>
    public bool DeleteFile(string filename)
    {
        if (FileExists(filename))
        {
            File.Delete(FilePath + filename);
            Debug.Log("File " + filename + " deleted!");
            return true;
        }

        Debug.Log("File " + filename + " does not exist!");
        return false;
    }

    /// <summary>
    /// Determines whether a file exists or not.
    /// </summary>
    /// <returns><c>true</c>, if exists, <c>false</c> otherwise.</returns>
    /// <param name="fileName">The name of the file.</param>
    public bool FileExists(string fileName)
    {
        return File.Exists(FilePath + fileName);
    }

    /// <summary>
    /// Checks if the local file has been updated.
    /// </summary>
    /// <returns><c>true</c>, if need update was fileed, <c>false</c> otherwise.</returns>
    /// <param name="fileName">File name.</param>
    /// <param name="newFileCreationTime">New file creation time.</param>
    public bool FileNeedUpdate(string fileName, DateTime? newFileCreationTime)
    {
        // no file, then update
        if (this.FileExists(fileName))
        {
            var fileHistory = this.filesHistoryFile.GetFileEntry(fileName);

            if (fileHistory != null && fileHistory.fileCreationTime != null)
            {
                var fileCreationTime = fileHistory.fileCreationTime;

                if (fileCreationTime >= newFileCreationTime)
                {
                    return false;
                }
            }
        }

        return true;
    }
    }
}

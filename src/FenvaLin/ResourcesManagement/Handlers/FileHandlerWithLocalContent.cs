/*
 * Extends FileHandler with a locally stored copy of the file. It tracks whether an update is
 * needed, loads the local bytes by label, builds a file name from label and mimetype, and exposes
 * streamed fragments of the content response.
 */
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.FileManagement;
using Belvinia.Entities;

namespace FenvaLin.ResourcesManagement.Handlers
{
    public class FileHandlerWithLocalContent : FileHandler
    {
        protected bool needUpdate;

        public FileHandlerWithLocalContent() : base()
        {

        }

        public override double DownloadProgress
        {
            get
            {
                // With no update needed, this reports 100 at once instead of the base download
                // progress.
                if(NeedUpdate)
                {
                    return base.DownloadProgress;
                }
                return 100;
            }
        }

        public bool HasContent
        {
            get
            {
                return _contentResponse != null && _contentResponse.Body != null;
            }
        }

        public byte[] LocalContent
        {
            get
            {
                // Reads from FileManager on every access, since nothing is cached here.
                return FileManager.Instance.LoadFile(label);
            }
        }

        public string FileName
        {
            get
            {
                // For label "intro" and mimetype "png" this gives "intro.png"; a null or empty
                // mimetype yields the bare label.
                if (string.IsNullOrEmpty(mimetype) == false)
                {
                    return label + "." + mimetype;
                }
                return label;
            }
        }

        public bool NeedUpdate
        {
            get { return needUpdate; }
            set { needUpdate = value; }
        }

        public bool UseStreaming
        {
            get;
            set;
        }

        public bool IsStreamingFinished
        {
            get
            {
                return _contentResponse.IsStreamingFinished;
            }
        }

        public long offset { get; set; }

        public List<byte[]> GetStreamedFragments()
        {
            // Returns null when streaming is off, without touching the response.
            if (!UseStreaming) return null;
            return _contentResponse.GetStreamedFragments();
        }
    }
}

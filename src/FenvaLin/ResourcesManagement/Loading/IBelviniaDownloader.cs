using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// A download of Belvinia files, as the download window follows it.
    /// </summary>
    public interface IBelviniaDownloader
    {
        List<string> FilesToLoad { get; }

        /// <summary>Share downloaded, from 0 to 1.</summary>
        float DownloadProgress { get; }

        /// <summary>Bytes to download.</summary>
        long DownloadSize { get; }

        void Abort();
    }
}

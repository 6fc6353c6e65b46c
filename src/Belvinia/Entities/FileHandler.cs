using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Request;

namespace Belvinia.Entities
{
    /// <summary>
    /// A file of the catalogue: its record (label, mimetype, size, times) and the download of its bytes from
    /// the platform's "files/{id}".
    /// </summary>
    public class FileHandler : Resource
    {
        const string FILES_URI = "files";

        PlatformRequest _contentRequest;

        /// <summary>
        /// The reply holding the downloaded bytes (or, when streaming, the fragments not yet taken).
        /// </summary>
        protected IResponse _contentResponse;

        public string mimetype
        {
            get { return GetString("mimetype"); }
        }

        public DateTime? creation_time
        {
            get { return GetDate("creation_time"); }
        }

        public DateTime? update_time
        {
            get { return GetDate("update_time"); }
        }

        /// <summary>
        /// Length of the file in bytes.
        /// </summary>
        public long Size
        {
            get { return GetLong("Size"); }
        }

        /// <summary>
        /// Percentage (0 to 100) of the bytes received.
        /// </summary>
        public virtual double DownloadProgress
        {
            get
            {
                if (_contentResponse != null && _contentResponse.IsStreamingFinished)
                {
                    return 100;
                }
                if (_contentRequest == null)
                {
                    return 0;
                }
                long length = _contentRequest.Length > 0 ? _contentRequest.Length : Size;
                return length > 0 ? Math.Min(100.0, _contentRequest.Received * 100.0 / length) : 0;
            }
        }

        /// <summary>
        /// The downloaded bytes (null until a download without streaming has ended).
        /// </summary>
        public byte[] Content
        {
            get { return _contentResponse != null ? _contentResponse.Body : null; }
        }

        /// <summary>
        /// Downloads the bytes. Without streaming callback runs once, when Content holds them; with streaming it
        /// runs for each batch of fragments received and once more when the stream has ended.
        /// </summary>
        public void DownloadContent(bool useStreaming, Action callback, Action<Exception> errorCallback)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(ID, "id", errorCallback))
                return;

            _contentResponse = null;
            _contentRequest = new PlatformRequest(CommunicationModule.ResolveUri(FILES_URI + "/" + Uri.EscapeDataString(ID)), HTTPMethods.Get, null, null);
            _contentRequest.Send((request, response) =>
            {
                Exception error = CommunicationModule.ExceptionFromResponse(response);
                if (error != null)
                {
                    CallbackTools.NotifyError(error, errorCallback);
                    return;
                }
                _contentResponse = response;
                CallbackTools.Call(callback);
            }, (exception) =>
            {
                CallbackTools.NotifyError(exception, errorCallback);
            }, useStreaming);
        }

        public void AbortDownload()
        {
            if (_contentRequest != null)
            {
                _contentRequest.Abort();
            }
        }
    }
}

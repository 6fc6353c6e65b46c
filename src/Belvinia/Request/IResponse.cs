using System.Collections.Generic;

namespace Belvinia.Request
{
    /// <summary>
    /// The platform's reply to a request. A streamed reply hands its body over in fragments.
    /// </summary>
    public interface IResponse
    {
        int StatusCode { get; }

        HeaderCollection Headers { get; }

        byte[] Body { get; }

        string BodyAsText { get; }

        bool IsStreamingFinished { get; }

        /// <summary>
        /// The fragments received since the last call (null when there are none).
        /// </summary>
        List<byte[]> GetStreamedFragments();
    }
}

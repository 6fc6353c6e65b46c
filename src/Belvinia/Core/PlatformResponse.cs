/*
 * Holds one HTTP reply's status, headers and body; for a streamed reply PlatformRequest adds each
 * fragment on the main thread, the game drains them with GetStreamedFragments, and
 * IsStreamingFinished tells when no more will come.
 */
using System.Collections.Generic;
using System.Text;
using Belvinia.Request;

namespace Belvinia.Core
{
    /// <summary>
    /// A reply of the platform as received over HTTP. A streamed reply collects its fragments until the game
    /// takes them.
    /// </summary>
    public class PlatformResponse : IResponse
    {
        List<byte[]> fragments = new List<byte[]>();
        string bodyAsText;

        public PlatformResponse(int statusCode, HeaderCollection headers)
        {
            StatusCode = statusCode;
            Headers = headers;
        }

        public int StatusCode { get; private set; }

        public HeaderCollection Headers { get; private set; }

        public byte[] Body { get; set; }

        public string BodyAsText
        {
            get
            {
                // Decoded from UTF-8 once and cached; null while Body is null, as it stays for a
                // streamed reply.
                if (bodyAsText == null && Body != null)
                {
                    bodyAsText = Encoding.UTF8.GetString(Body);
                }
                return bodyAsText;
            }
        }

        public bool IsStreamingFinished { get; set; }

        public void AddFragment(byte[] fragment)
        {
            fragments.Add(fragment);
        }

        public List<byte[]> GetStreamedFragments()
        {
            if (fragments.Count == 0)
            {
                return null;
            }
            // The pending list is handed over and replaced, so each fragment is returned once;
            // null means none arrived since the last call.
            List<byte[]> taken = fragments;
            fragments = new List<byte[]>();
            return taken;
        }
    }
}

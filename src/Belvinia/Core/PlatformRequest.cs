/*
 * Sends one HTTP request to the platform on a thread-pool task and carries its outcome back to the
 * main thread. Each reply, fragment or failure is queued with DelayDispatcher.Dispatch, so the
 * callbacks run inside RunDue in the order they were queued. Send starts exchange, which builds
 * the message, waits only for the reply's headers, then reads the body whole or in 64 KiB
 * fragments and passes each through deliver. Abort sets IsAborted and cancels the pending I/O, and
 * every queued callback checks IsAborted when it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP;
using Belvinia.Request;

namespace Belvinia.Core
{
    /// <summary>
    /// One HTTP exchange with the platform (System.Net.Http). It is sent on a worker thread; the reply, or the
    /// failure to get one, is handed to the main thread through DelayDispatcher.
    /// </summary>
    public class PlatformRequest : IRequest
    {
        const int FRAGMENT_SIZE = 64 * 1024;

        /// <summary>
        /// One client serves every request; each request has its own cancellation source, so Abort
        /// stops only its own exchange.
        /// </summary>
        static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };

        readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public PlatformRequest(Uri uri, HTTPMethods method, HeaderCollection headers, string body)
        {
            Uri = uri;
            Method = method;
            Headers = headers ?? new HeaderCollection();
            Body = body;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods Method { get; private set; }

        public HeaderCollection Headers { get; private set; }

        public string Body { get; private set; }

        public bool IsAborted { get; private set; }

        /// <summary>
        /// Bytes of the body received so far, and the announced length (-1 when unknown).
        /// </summary>
        public long Received { get; private set; }

        public long Length { get; private set; }

        /// <summary>
        /// Sends the request. onReply gets the whole reply; with useStreaming it is called for each batch of
        /// body fragments of a successful reply and once more when the body has ended.
        /// </summary>
        public void Send(Action<PlatformRequest, PlatformResponse> onReply, Action<Exception> onFailure, bool useStreaming = false)
        {
            Length = -1;
            Task.Run(async () =>
            {
                try
                {
                    await exchange(onReply, useStreaming);
                }
                catch (Exception e)
                {
                    // An abort cancels the token and ends here with a cancellation exception,
                    // which is not reported; IsAborted is checked again on the main thread because
                    // Abort may come after the failure is queued.
                    if (!IsAborted)
                    {
                        DelayDispatcher.Dispatch(() =>
                        {
                            if (!IsAborted && onFailure != null)
                            {
                                onFailure(new ServerUnreachableException(string.Format("{0} {1} failed: {2}", Method, Uri, e.Message)));
                            }
                        });
                    }
                }
            });
        }

        public void Abort()
        {
            IsAborted = true;
            cancellation.Cancel();
        }

        async Task exchange(Action<PlatformRequest, PlatformResponse> onReply, bool useStreaming)
        {
            // HTTPMethods names are upper-cased into the verb, e.g. Get becomes GET.
            var message = new HttpRequestMessage(new HttpMethod(Method.ToString().ToUpperInvariant()), Uri);
            foreach (KeyValuePair<string, string> header in Headers)
            {
                // Content-Type is a content header, not a request header; the StringContent below
                // sets it to application/json.
                if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (Body != null)
            {
                message.Content = new StringContent(Body, Encoding.UTF8, "application/json");
            }

            // ResponseHeadersRead makes SendAsync return once the headers have come, so the body
            // can be read afterwards in pieces.
            using (HttpResponseMessage reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellation.Token))
            {
                var headers = new Dictionary<string, List<string>>();
                // Content-Length and Content-Type are content headers, so both collections are
                // merged; a name in both keeps the content header's values.
                foreach (var header in reply.Headers.Concat(reply.Content.Headers))
                {
                    headers[header.Key] = header.Value.ToList();
                }
                var response = new PlatformResponse((int)reply.StatusCode, HeaderCollection.FromDictionary(headers));
                Length = reply.Content.Headers.ContentLength ?? -1;

                // An error reply is read whole even when streaming, so the callback gets its
                // complete body in a single delivery.
                if (!useStreaming || !reply.IsSuccessStatusCode)
                {
                    byte[] body = await reply.Content.ReadAsByteArrayAsync(cancellation.Token);
                    Received = body.Length;
                    response.Body = body;
                    response.IsStreamingFinished = true;
                    deliver(onReply, response, null, false);
                    return;
                }

                using (Stream stream = await reply.Content.ReadAsStreamAsync(cancellation.Token))
                {
                    var buffer = new byte[FRAGMENT_SIZE];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellation.Token)) > 0)
                    {
                        Received += read;
                        // The buffer is refilled by the next read while the dispatched callback
                        // waits for the main thread, so each fragment is copied into its own array
                        // of exactly read bytes.
                        deliver(onReply, response, buffer.Take(read).ToArray(), false);
                    }
                }
                // The final delivery carries no fragment and only marks the stream finished.
                deliver(onReply, response, null, true);
            }
        }

        void deliver(Action<PlatformRequest, PlatformResponse> onReply, PlatformResponse response, byte[] fragment, bool finished)
        {
            // Deliveries are queued in the order they are made and are all due at once, so the
            // main thread adds fragments in reading order; the same response object is passed each
            // time and collects fragments until GetStreamedFragments takes them.
            DelayDispatcher.Dispatch(() =>
            {
                if (IsAborted)
                {
                    return;
                }
                if (fragment != null)
                {
                    response.AddFragment(fragment);
                }
                if (finished)
                {
                    response.IsStreamingFinished = true;
                }
                onReply(this, response);
            });
        }
    }
}

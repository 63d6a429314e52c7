using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace QuateVia.http
{
    public enum HTTPRequestState
    {
        Created,
        Sending,
        Finished
    }

    /// <summary>
    /// What a server answered: the HTTP status and the body.
    /// </summary>
    public class HTTPResponse
    {
        public int status;
        public byte[] bytes;

        /// <summary>
        /// The body as UTF-8 text (a firewall's HTML page shows up here).
        /// </summary>
        public string Text
        {
            get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
        }
    }

    /// <summary>
    /// One HTTP request through System.Net.Http. Send runs it on its own thread (or on the
    /// caller's); State turns Finished when it ends, with either response or exception set.
    /// </summary>
    public class HTTPRequest
    {
        /// <summary>
        /// One client for every request; each request has its own timeout.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string method;
        private readonly string url;
        private readonly byte[] body;
        private readonly string name;
        private volatile HTTPRequestState state = HTTPRequestState.Created;

        public HTTPResponse response;
        public Exception exception;

        public HTTPRequestState State
        {
            get { return state; }
        }

        /// <param name="method">"get" or "post" (any case)</param>
        /// <param name="body">Bytes to post, or null</param>
        /// <param name="name">Shown in the thread name and errors</param>
        public HTTPRequest(string method, string url, byte[] body, string name)
        {
            this.method = method.ToUpperInvariant();
            this.url = url;
            this.body = body;
            this.name = name;
        }

        /// <summary>
        /// Starts the request. With threaded the call returns at once and the request runs on a
        /// thread of its own; otherwise it returns when the request has finished.
        /// </summary>
        public void Send(float timeOutSeconds, bool threaded)
        {
            state = HTTPRequestState.Sending;
            if (threaded)
            {
                Thread thread = new Thread(() => Run(timeOutSeconds));
                thread.IsBackground = true;
                thread.Name = "HTTP " + name;
                thread.Start();
            }
            else
            {
                Run(timeOutSeconds);
            }
        }

        private void Run(float timeOutSeconds)
        {
            try
            {
                using (CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeOutSeconds)))
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    }
                    using (HttpResponseMessage reply = client.SendAsync(message, cancel.Token).GetAwaiter().GetResult())
                    {
                        HTTPResponse r = new HTTPResponse();
                        r.status = (int)reply.StatusCode;
                        r.bytes = reply.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        response = r;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                exception = new TimeoutException("Request " + name + " to " + url + " timed out after " + timeOutSeconds + " s");
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                state = HTTPRequestState.Finished;
            }
        }
    }
}

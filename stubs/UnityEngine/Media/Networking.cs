// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers), written for this project: it keeps its state and draws/plays/simulates nothing.
// Requests are real HTTP requests made through System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Receives the response body.</summary>
    public class DownloadHandler : IDisposable
    {
        byte[] _data;

        public byte[] data { get { return _data; } }
        /// <summary>
        /// This stub always decodes the body as UTF-8, whereas Unity uses the charset named in the
        /// response's Content-Type header and falls back to UTF-8 only when none is given.
        /// </summary>
        public string text { get { return _data != null ? Encoding.UTF8.GetString(_data) : null; } }
        public bool isDone { get; private set; }

        internal void Receive(byte[] body) { _data = body; isDone = true; }
        public void Dispose() { }
    }

    /// <summary>Keeps the whole body in memory.</summary>
    public class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>Supplies the request body.</summary>
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    /// <summary>The operation of a sent request: done when the HTTP exchange has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { return webRequest.isDone; } }
    }

    /// <summary>An HTTP request sent on a worker thread; its results are read once isDone is true.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";

        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        CancellationTokenSource _cancel;
        volatile bool _aborted;
        Task _task;

        public string url;
        public string method = kHttpVerbGET;
        /// <summary>Seconds before the request is given up; 0 waits without limit.</summary>
        public int timeout;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public bool disposeDownloadHandlerOnDispose = true;
        public bool disposeUploadHandlerOnDispose = true;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool isDone { get { return _task != null && _task.IsCompleted; } }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        /// <summary>
        /// Headers are read only when the exchange builds its message, so a header set after
        /// sending is stored but never sent in this stub, whereas Unity throws
        /// InvalidOperationException once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) { _headers[name] = value; }

        /// <summary>Starts the request on a worker thread.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call starts nothing here and returns a new operation for the same exchange,
            // whereas Unity throws InvalidOperationException when a request that was already sent
            // is sent again.
            if (_task == null)
            {
                result = Result.InProgress;
                _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                _task = Task.Run(Exchange);
            }
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        async Task Exchange()
        {
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null && uploadHandler.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in _headers)
                {
                    if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (var resp = await Client.SendAsync(msg, _cancel.Token))
                {
                    byte[] body = await resp.Content.ReadAsByteArrayAsync(_cancel.Token);
                    responseCode = (long)resp.StatusCode;
                    downloadedBytes = (ulong)body.Length;
                    if (downloadHandler != null) downloadHandler.Receive(body);
                    if (responseCode >= 400)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                        result = Result.ProtocolError;
                    }
                    else result = Result.Success;
                }
            }
            catch (OperationCanceledException)
            {
                error = _aborted ? "Request aborted" : "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
                result = Result.ConnectionError;
            }
        }

        public void Abort()
        {
            if (_cancel == null || isDone) return;
            _aborted = true;
            _cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }
    }
}

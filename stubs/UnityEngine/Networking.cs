// Stand-in for the game engine's web requests (UnityEngine.Networking): real HTTP through
// System.Net.Http; a coroutine yields on SendWebRequest until the response is in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    /// <summary>Completes once the request has finished: a coroutine can yield on it.</summary>
    public sealed class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        private readonly UnityWebRequest _request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { _request = request; }
        public override bool keepWaiting => !_request.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        private static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private Task _task;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public Uri uri { get => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : null; set => url = value?.ToString(); }
        /// <summary>
        /// The request method is fixed at construction and kept private here, whereas Unity's
        /// UnityWebRequest exposes method as a public property that can be set before the request
        /// is sent.
        /// </summary>
        private readonly string method;
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        private volatile bool _done;
        /// <summary>
        /// Whether the request has finished is internal here and read only by the yield
        /// instruction; in Unity isDone is a public property.
        /// </summary>
        internal bool isDone => _done;

        public void SetRequestHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>Starts the request on the thread pool; the returned operation finishes with it.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            _task = Task.Run(RunAsync);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task RunAsync()
        {
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), url);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                }
                foreach (var h in _headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        msg.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await s_client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null)
                {
                    downloadHandler.data = body;
                }
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                else
                {
                    result = Result.Success;
                }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                // A failed connection reports the .NET exception's message, so the error text
                // differs from Unity's own wording for such failures.
                error = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                _done = true;
            }
        }

        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}

// Engine stand-in: UnityWebRequest, a real HTTP request over one shared HttpClient, finished on a background task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET";

        // Redirects are followed here, one hop at a time, so redirectLimit can be honoured per request.
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        { Timeout = Timeout.InfiniteTimeSpan };

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly object gate = new object();
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        volatile bool done;
        volatile bool aborted;

        public string url;
        public string method;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public int timeout;
        public int redirectLimit = 32;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => done;
        public float downloadProgress => done ? 1f : downloadHandler != null ? downloadHandler.Progress : 0f;

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Header name cannot be empty");
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value ?? ""));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; it cannot be sent twice.");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = cancel.Token;
            Task.Run(() => Run(token));
            return operation;
        }

        async Task Run(CancellationToken token)
        {
            var handler = downloadHandler;
            long status = 0;
            try
            {
                var target = new Uri(url, UriKind.Absolute);
                for (int hops = 0; ; hops++)
                {
                    using (var request = Build(target))
                    using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        status = (int)response.StatusCode;
                        var location = response.Headers.Location;
                        if (status >= 300 && status < 400 && location != null)
                        {
                            if (hops >= redirectLimit) { Finish(Result.ProtocolError, status, "Redirect limit exceeded"); return; }
                            target = location.IsAbsoluteUri ? location : new Uri(target, location);
                            continue;
                        }
                        if (handler != null)
                        {
                            handler.Begin(response.Content.Headers.ContentLength);
                            var body = await response.Content.ReadAsStreamAsync(token);
                            var buffer = new byte[65536];
                            int n;
                            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0) handler.Receive(buffer, n);
                            handler.Close();
                        }
                        if (status >= 200 && status < 300) Finish(Result.Success, status, null);
                        else Finish(Result.ProtocolError, status, "HTTP/1.1 " + status + " " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (OperationCanceledException) { Finish(Result.ConnectionError, 0, aborted ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) { Finish(Result.ConnectionError, 0, e.InnerException?.Message ?? e.Message); }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            { Finish(Result.DataProcessingError, status, e.Message); }
            catch (Exception e) { Finish(Result.ConnectionError, 0, e.Message); }
            finally { handler?.Close(); }
        }

        HttpRequestMessage Build(Uri target)
        {
            var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
            {
                if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                else if (request.Content != null) { request.Content.Headers.Remove(h.Key); request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
            }
            return request;
        }

        // The first finish wins: the response, a failure or Abort. isDone flips last so the main thread sees a whole result.
        void Finish(Result outcome, long code, string message)
        {
            lock (gate)
            {
                if (done) return;
                result = outcome; responseCode = code; error = message;
                done = true;
            }
        }

        public void Abort()
        {
            if (done || operation == null) return;
            aborted = true;
            Finish(Result.ConnectionError, 0, "Request aborted");
            try { cancel?.Cancel(); } catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Both handlers are always disposed; Unity does so only while
        /// disposeDownloadHandlerOnDispose and disposeUploadHandlerOnDispose are true, their
        /// default.
        /// </summary>
        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}

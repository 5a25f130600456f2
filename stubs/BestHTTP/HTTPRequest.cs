// Best.HTTP stand-in: requests are sent through System.Net.Http.HttpClient; the callback runs on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Request.Upload;
using UnityEngine;

namespace Best.HTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    /// <summary>
    /// Best.HTTP also has Queued and Aborted states; here a request goes straight from Initial to
    /// Processing and never ends as aborted.
    /// </summary>
    public enum HTTPRequestStates { Initial, Processing, Finished, Error, ConnectionTimedOut, TimedOut }

    public sealed class TimeoutSettings
    {
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
    }

    public sealed class UploadSettings
    {
        /// <summary>The request body; the request disposes it once sent.</summary>
        public UploadStreamBase UploadStream { get; set; }
    }

    /// <summary>
    /// Only the status code and body are kept; Best.HTTP's response also carries headers and the
    /// status message.
    /// </summary>
    public sealed class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }

        public byte[] Data { get; }

        public string DataAsText => System.Text.Encoding.UTF8.GetString(Data);

        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    /// <summary>
    /// A server that cannot be reached, or a timeout, gives the callback a null response, with State
    /// Error/ConnectionTimedOut/TimedOut and Exception set; any HTTP status gives a response.
    /// </summary>
    public sealed class HTTPRequest
    {
        private readonly Uri m_Uri;
        private readonly HttpMethod m_Method;
        private readonly OnRequestFinishedDelegate m_Callback;
        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HttpMethod method, OnRequestFinishedDelegate callback)
        {
            m_Uri = uri;
            m_Method = method;
            m_Callback = callback;
        }

        public static HTTPRequest CreateGet(string url, OnRequestFinishedDelegate callback) => new HTTPRequest(new Uri(url), HttpMethod.Get, callback);

        public static HTTPRequest CreatePost(string url, OnRequestFinishedDelegate callback) => new HTTPRequest(new Uri(url), HttpMethod.Post, callback);

        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();

        public UploadSettings UploadSettings { get; } = new UploadSettings();

        public HTTPRequestStates State { get; private set; }

        public Exception Exception { get; private set; }

        public void SetHeader(string name, string value)
        {
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            Task.Run(async () =>
            {
                var response = await Run();
                Engine.SyncContext.Post(_ => m_Callback?.Invoke(this, response), null);
            });
            return this;
        }

        private async Task<HTTPResponse> Run()
        {
            var handler = new SocketsHttpHandler { ConnectTimeout = TimeoutSettings.ConnectTimeout, UseProxy = false };
            using (var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
            using (var timeout = new CancellationTokenSource(TimeoutSettings.Timeout))
            using (var message = new HttpRequestMessage(m_Method, m_Uri))
            using (UploadSettings.UploadStream)
            {
                if (UploadSettings.UploadStream != null) message.Content = new StreamContent(UploadSettings.UploadStream);
                foreach (var h in m_Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                try
                {
                    using (var response = await client.SendAsync(message, timeout.Token))
                    {
                        var data = await response.Content.ReadAsByteArrayAsync();
                        State = HTTPRequestStates.Finished;
                        return new HTTPResponse((int)response.StatusCode, data);
                    }
                }
                catch (Exception e)
                {
                    Exception = e;
                    State = timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut
                        : e is TaskCanceledException || e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                    Debug.LogWarning($"HTTP request {m_Method} {m_Uri} failed ({State}): {e.Message}");
                    return null;
                }
            }
        }
    }
}

namespace Best.HTTP.Request.Upload
{
    /// <summary>A request body: the bytes the request reads and sends.</summary>
    public abstract class UploadStreamBase : System.IO.MemoryStream
    {
        protected UploadStreamBase(byte[] data) : base(data, false) { }
    }
}

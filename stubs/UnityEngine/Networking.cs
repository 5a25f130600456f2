// Unity engine stand-in: UnityWebRequest for the audio clip request of a local file (read at once; no decoding).
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13,
        WAV = 20
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        internal UnityWebRequest(string url) { this.url = url; }

        public string url { get; }

        public Result result { get; private set; }

        public string error { get; private set; }

        /// <summary>
        /// Completes at once and only checks that the file exists, unlike Unity, which sends the
        /// request asynchronously and downloads and decodes the data.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (File.Exists(path))
            {
                result = Result.Success;
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            var op = new UnityWebRequestAsyncOperation();
            op.Complete();
            return op;
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www.result != UnityWebRequest.Result.Success) throw new InvalidOperationException("The request did not succeed: " + www.error);
            return new AudioClip { name = Path.GetFileNameWithoutExtension(www.url) };
        }
    }
}

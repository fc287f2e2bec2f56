// Stand-in for the engine's web requests: GET of http(s) and file:// URLs on a background thread,
// with handlers for raw bytes, WAV audio clips and PNG/JPEG textures.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public bool streamAudio { get; set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return AudioClip.fromWav(www.downloadHandler.data ?? new byte[0], Path.GetFileNameWithoutExtension(www.url));
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            return Texture2D.fromImage(www.downloadHandler.data ?? new byte[0]);
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone { get { return request.isDone; } }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        long received, expected;
        volatile bool done;

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get { return done ? 1 : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0; } }

        public UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, new DownloadHandler()); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call starts a second fetch on the same request, whereas Unity throws when a
            // request is sent twice.
            Task.Run(() => fetch());
            return new UnityWebRequestAsyncOperation { request = this };
        }

        public AsyncOperation Send() { return SendWebRequest(); }

        void fetch()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    expected = new FileInfo(uri.LocalPath).Length;
                    downloadHandler.data = File.ReadAllBytes(uri.LocalPath);
                    responseCode = 200;
                }
                else
                {
                    using (var response = client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancel.Token).Result)
                    {
                        responseCode = (long)response.StatusCode;
                        expected = response.Content.Headers.ContentLength ?? 0;
                        using (var stream = response.Content.ReadAsStreamAsync().Result)
                        using (var memory = new MemoryStream())
                        {
                            var buffer = new byte[16384];
                            int n;
                            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                cancel.Token.ThrowIfCancellationRequested();
                                memory.Write(buffer, 0, n);
                                Interlocked.Add(ref received, n);
                            }
                            downloadHandler.data = memory.ToArray();
                        }
                        if (responseCode >= 400)
                        {
                            isHttpError = true;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = cancel.IsCancellationRequested ? "Request aborted" : (e is AggregateException ? e.InnerException : e).Message;
            }
            done = true;
        }

        public void Abort()
        {
            cancel.Cancel();
        }

        /// <summary>Releases the request; one still in flight is aborted.</summary>
        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            // The audio type is ignored and GetContent decodes only WAV data, giving null for
            // anything else, whereas Unity decodes the type asked for.
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip());
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerTexture());
        }
    }
}

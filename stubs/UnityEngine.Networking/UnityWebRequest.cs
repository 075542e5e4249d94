// Stand-in for UnityEngine.Networking: UnityWebRequest (GET/POST through .NET for http(s)://, file reads for
// file:// and plain paths), done at once when sent; its async operation is yieldable from coroutines.
// UnityWebRequestMultimedia.GetAudioClip and DownloadHandlerAudioClip (a clip with the WAV header's length, else ffprobe's).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        /// <summary>
        /// Always decoded as UTF-8 here; Unity reads the charset from the response's Content-Type
        /// header and falls back to UTF-8 only when none is given.
        /// </summary>
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        public string error { get; internal set; }

        internal virtual void Received(UnityWebRequest request, byte[] body) => bytes = body;

        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;

        internal override void Received(UnityWebRequest request, byte[] body)
        {
            base.Received(request, body);
            File.WriteAllBytes(path, body);
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D texture;

        public DownloadHandlerTexture() { }

        internal override void Received(UnityWebRequest request, byte[] body)
        {
            base.Received(request, body);
            texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(request.url) };
            texture.LoadImage(body);
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.audioType = audioType; }

        public AudioType audioType { get; }

        internal override void Received(UnityWebRequest request, byte[] body)
        {
            base.Received(request, body);
            clip = AudioClip.FromBytes(Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(request.url ?? "")), body);
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.clip;
    }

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

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>();

        public UnityWebRequest() { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            // The type is fixed to url-encoded here; Unity takes it from the form's own
            // Content-Type header, which becomes multipart/form-data when the form holds binary
            // fields.
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }

        /// <summary>Does the request now (file:// or a path: the file; http(s)://: through .NET).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            // A request already sent does not run again and still gives a finished operation;
            // Unity instead throws InvalidOperationException on a second send.
            if (result == Result.InProgress) Perform();
            op.Finish();
            return op;
        }

        void Perform()
        {
            downloadHandler ??= new DownloadHandlerBuffer();
            try
            {
                var u = url ?? "";
                Uri parsed;
                if (!Uri.TryCreate(u, UriKind.Absolute, out parsed) || parsed.IsFile)
                {
                    // "file:///" + an absolute path gives four slashes here: one slash before the path, as a Unix path.
                    var path = u.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? "/" + Uri.UnescapeDataString(u.Substring(5)).TrimStart('/') : u;
                    if (!File.Exists(path))
                    {
                        Fail(Result.ConnectionError, "Cannot connect to destination host");
                        return;
                    }
                    responseCode = 0;
                    downloadHandler.Received(this, File.ReadAllBytes(path));
                    result = Result.Success;
                    return;
                }
                var req = (HttpWebRequest)WebRequest.Create(parsed);
                req.Method = method;
                if (timeout > 0) req.Timeout = timeout * 1000;
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                    else if (h.Key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = h.Value;
                    else req.Headers[h.Key] = h.Value;
                }
                if (uploadHandler?.data != null)
                {
                    req.ContentType ??= uploadHandler.contentType ?? "application/octet-stream";
                    req.ContentLength = uploadHandler.data.Length;
                    using (var s = req.GetRequestStream()) s.Write(uploadHandler.data, 0, uploadHandler.data.Length);
                }
                using (var resp = (HttpWebResponse)req.GetResponse())
                    Received(resp);
                result = Result.Success;
            }
            catch (WebException e) when (e.Response is HttpWebResponse resp)
            {
                Received(resp);
                Fail(Result.ProtocolError, $"HTTP/1.1 {(int)resp.StatusCode} {resp.StatusDescription}");
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException || e is NotSupportedException || e is UnauthorizedAccessException)
            {
                Fail(Result.ConnectionError, e is WebException we && we.Status == WebExceptionStatus.Timeout ? "Request timeout" : "Cannot connect to destination host");
            }
        }

        void Received(HttpWebResponse resp)
        {
            responseCode = (long)resp.StatusCode;
            foreach (string k in resp.Headers.Keys) responseHeaders[k] = resp.Headers[k];
            using (var s = resp.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                s?.CopyTo(ms);
                downloadHandler.Received(this, ms.ToArray());
            }
        }

        void Fail(Result r, string message)
        {
            result = r;
            error = message;
        }

        /// <summary>
        /// Empty here, so the handlers are not disposed with the request; Unity's Dispose releases
        /// the request's native memory and, by default, its download and upload handlers.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

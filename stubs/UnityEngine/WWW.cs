// Stand-in for UnityEngine.WWW (Unity engine): really reads file:// URLs and sends an HTTP GET (a POST with a WWWForm) (to the host:port that HostOverrides maps a host name to, if any); a coroutine waits on it; an unknown host or a failed request gives error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// The start's setting that points a host name the code names at this machine: a request to
        /// a host in the map goes to the "host:port" it maps to instead (e.g. "lobby.example" to
        /// "127.0.0.1:5000"). The url the caller sees stays the one it asked for.
        /// </summary>
        public static readonly Dictionary<string, string> HostOverrides = new Dictionary<string, string>();

        private readonly Task request;
        private byte[] body;
        private string failure;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            request = Task.Run(() => Fetch(url, form));
        }

        public string url { get; private set; }

        public bool isDone { get { return request.IsCompleted; } }

        public float progress { get { return isDone ? 1f : 0f; } }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>Null when the request succeeded. Like Unity's, reading it before the end waits for the end.</summary>
        public string error { get { request.Wait(); return failure; } }

        public byte[] bytes { get { request.Wait(); return body ?? new byte[0]; } }

        /// <summary>The body as UTF-8 text, without a byte order mark.</summary>
        public string text
        {
            get
            {
                byte[] b = bytes;
                int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, start, b.Length - start);
            }
        }

        /// <summary>The reply's headers, upper-case names, with "STATUS" holding the status line (e.g. "HTTP/1.1 200 OK").</summary>
        public Dictionary<string, string> responseHeaders { get { request.Wait(); return headers; } }

        /// <summary>
        /// Takes the downloaded image's size (read from a PNG header); nothing is decoded. Data that
        /// is not a PNG gives Unity's 8x8 error texture size.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            byte[] b = bytes;
            bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47;
            texture.width = png ? (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19] : 8;
            texture.height = png ? (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23] : 8;
        }

        /// <summary>A new texture of the downloaded image's size (see LoadImageIntoTexture).</summary>
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(8, 8);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void Dispose() { }

        private void Fetch(string url, WWWForm form)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    body = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                string target;
                lock (HostOverrides) HostOverrides.TryGetValue(uri.Host, out target);
                if (target != null)
                {
                    string[] hostPort = target.Split(':');
                    var moved = new UriBuilder(uri) { Host = hostPort[0] };
                    if (hostPort.Length > 1) moved.Port = int.Parse(hostPort[1]);
                    uri = moved.Uri;
                }
                HttpResponseMessage reply;
                if (form == null)
                {
                    reply = http.GetAsync(uri).GetAwaiter().GetResult();
                }
                else
                {
                    var content = new ByteArrayContent(form.data);
                    content.Headers.TryAddWithoutValidation("Content-Type", form.headers["Content-Type"]);
                    reply = http.PostAsync(uri, content).GetAwaiter().GetResult();
                }
                using (reply)
                {
                    headers["STATUS"] = string.Format("HTTP/{0} {1} {2}", reply.Version, (int)reply.StatusCode, reply.ReasonPhrase);
                    foreach (var h in reply.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in reply.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    body = reply.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if ((int)reply.StatusCode >= 400)
                    {
                        failure = (int)reply.StatusCode + " " + reply.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                failure = inner.Message;
            }
        }
    }
}

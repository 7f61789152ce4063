// Stand-in for Unity's WWW and WWWForm. Local paths and file:// URLs are read from disk; http(s)
// goes through HttpClient, but only to this machine: a host is sent here when the setting
// GAME_WEB_HOSTS maps it ("host=127.0.0.1:8185,other=..." or "*=127.0.0.1:8185" for every host);
// any other host fails as it would offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        const string Boundary = "----form-boundary-5a7c";
        readonly List<(string name, byte[] value, string file, string mime)> m_fields = new List<(string, byte[], string, string)>();
        bool Multipart => m_fields.Any(f => f.file != null);
        /// <summary>The body's content type: url-encoded, or multipart once binary data is added.</summary>
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = Multipart ? "multipart/form-data; boundary=" + Boundary : "application/x-www-form-urlencoded" };
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = "file.dat", string mimeType = "application/octet-stream") =>
            m_fields.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        public byte[] data
        {
            get
            {
                if (!Multipart) return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => WWW.EscapeURL(f.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.value)))));
                var body = new List<byte>();
                foreach (var f in m_fields)
                {
                    string head = "--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" + (f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime : "") + "\r\n\r\n";
                    body.AddRange(Encoding.UTF8.GetBytes(head)); body.AddRange(f.value); body.AddRange(Encoding.UTF8.GetBytes("\r\n"));
                }
                body.AddRange(Encoding.UTF8.GetBytes("--" + Boundary + "--\r\n"));
                return body.ToArray();
            }
        }
    }

    public class WWW : IDisposable
    {
        /// <summary>
        /// Requests here time out after 20 seconds, which Unity's WWW does not do.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        Texture2D m_texture;

        public string url { get; }
        public bool isDone => m_done;
        public string error { get; private set; }
        public byte[] bytes => m_bytes;
        public string text => Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public Texture2D texture
        {
            get
            {
                // The texture is decoded once and kept, so every read returns the same object; in
                // Unity each read of texture allocates a new Texture2D.
                if (m_texture == null) { m_texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url) }; m_texture.LoadImage(m_bytes); }
                return m_texture;
            }
        }

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                string path = url.StartsWith("file://") ? url.Substring(7) : url;
                try { m_bytes = File.ReadAllBytes(path); } catch (Exception e) { error = e.Message; }
                m_done = true;
                return;
            }
            Uri target = Redirect(new Uri(url));
            if (target == null) { error = "Cannot resolve destination host"; m_done = true; return; }
            Send(target, postData, headers);
        }

        async void Send(Uri target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    if (headers != null && headers.TryGetValue("Content-Type", out string ct)) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                if (headers != null) foreach (var h in headers.Where(h => h.Key != "Content-Type")) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                HttpResponseMessage res = await s_client.SendAsync(req);
                m_bytes = await res.Content.ReadAsByteArrayAsync();
                if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
            }
            catch (Exception e) { error = e.Message; }
            m_done = true;
        }

        /// <summary>Where a request for this URL goes: loopback as it is, a mapped host to its address, else nowhere.</summary>
        static Uri Redirect(Uri uri)
        {
            if (uri.IsLoopback) return uri;
            foreach (string entry in (Environment.GetEnvironmentVariable("GAME_WEB_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=', 2);
                if (kv.Length == 2 && (kv[0].Trim() == "*" || kv[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase)))
                    return new UriBuilder(uri) { Scheme = "http", Host = kv[1].Trim().Split(':')[0], Port = kv[1].Contains(':') ? int.Parse(kv[1].Split(':')[1]) : 80 }.Uri;
            }
            return null;
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
        /// <summary>
        /// Dispose does nothing in this stub, so a request still in flight keeps running; Unity's
        /// Dispose aborts an unfinished download.
        /// </summary>
        public void Dispose() { }
    }
}

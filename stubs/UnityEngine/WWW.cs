// Stand-in for the engine's WWW: real HTTP (GET, POST with a form or bytes and headers) and file:// reads,
// completed on a background task.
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
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
        Texture2D m_Texture;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Task.Run(() => Fetch(url, postData, headers));
        }
        public WWW(string url, byte[] postData, System.Collections.Hashtable headers) : this(url, postData, ToDictionary(headers)) { }

        static Dictionary<string, string> ToDictionary(System.Collections.Hashtable table)
        {
            var d = new Dictionary<string, string>();
            if (table != null) foreach (System.Collections.DictionaryEntry e in table) d[e.Key.ToString()] = e.Value?.ToString();
            return d;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(new Uri(url).LocalPath);
                    if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                    else m_Error = "Couldn't open file " + path;
                    return;
                }
                using var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await s_Client.SendAsync(request).ConfigureAwait(false);
                m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase
                };
                foreach (var h in response.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                m_ResponseHeaders = rh;
                if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                m_Error = e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                progress = 1f;
                m_Done = true;
            }
        }

        public string url => m_Url;
        public bool isDone => m_Done;
        /// <summary>
        /// Set only in Fetch's finally, so it stays 0 for the whole transfer and then jumps to 1;
        /// Unity's WWW reports partial progress as bytes arrive.
        /// </summary>
        public float progress { get; private set; }
        public float uploadProgress => m_Done ? 1f : 0f;
        /// <summary>
        /// Stays 0 until the fetch ends, where Unity's WWW counts bytes as they come in.
        /// </summary>
        public int bytesDownloaded => m_Done ? m_Bytes.Length : 0;
        public string error => m_Done ? m_Error : null;
        public byte[] bytes => m_Done ? m_Bytes : new byte[0];
        public int size => bytes.Length;
        public string text => m_Done ? Encoding.UTF8.GetString(m_Bytes) : "";
        public Dictionary<string, string> responseHeaders => m_ResponseHeaders;
        public override bool keepWaiting => !m_Done;

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) { m_Texture = new Texture2D(2, 2); m_Texture.LoadImage(bytes); }
                return m_Texture;
            }
        }
        public Texture2D textureNonReadable => texture;
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        /// <summary>
        /// Makes an empty clip named after the URL, with 0 samples, and ignores the downloaded
        /// bytes and threeD; Unity's WWW decodes the audio from the response.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD = false, bool stream = false) => AudioClip.Create(Path.GetFileNameWithoutExtension(m_Url), 0, 1, 44100, stream);
        public AudioClip audioClip => GetAudioClip();
        public AssetBundle assetBundle => m_Done && m_Error == null ? m_Bundle ??= AssetBundle.LoadFromMemory(m_Bytes) : null;

        /// <summary>
        /// Does nothing in this stub, and the background fetch keeps running; Unity's WWW aborts
        /// the request and frees it here.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Ignores version and crc and caches nothing, so each call downloads again; Unity's WWW
        /// uses them to reuse a cached bundle.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0) => new WWW(url);
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        /// <summary>
        /// Ignores the Encoding argument, since Uri.EscapeDataString always escapes as UTF-8;
        /// Unity's WWW escapes with the encoding it is given.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));
    }


    // A form posted by WWW: url-encoded fields, or multipart when it carries binary data.
    public class WWWForm
    {
        readonly List<KeyValuePair<string, object>> m_Fields = new List<KeyValuePair<string, object>>();
        readonly List<(string name, byte[] data, string file, string mime)> m_Files = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----form" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, object>(fieldName, value ?? ""));
        /// <summary>
        /// Drops the Encoding, so data always writes the value as UTF-8; Unity's WWWForm encodes
        /// the field with it.
        /// </summary>
        public void AddField(string fieldName, string value, Encoding e) => AddField(fieldName, value);
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null)
            => m_Files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Files.Count > 0 ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                {
                    var parts = new List<string>();
                    foreach (var f in m_Fields) parts.Add(WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL((string)f.Value));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in m_Fields)
                    Write("--" + m_Boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in m_Files)
                {
                    Write("--" + m_Boundary + "\r\nContent-Type: " + f.mime + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}

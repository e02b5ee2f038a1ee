// Stand-in for the Unity engine's WWW and WWWForm: not the engine. http/https go through .NET's HttpClient (which
// honours the http_proxy environment variable), file:// and jar:file:// URLs read the local disk, and
// LoadFromCacheOrDownload keeps its cache in a folder under Application.temporaryCachePath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly string m_Url;
        volatile bool m_Done;
        long m_Read, m_Length = -1;
        byte[] m_Bytes;
        string m_Error;
        AssetBundle m_Bundle;
        bool m_BundleMade;

        public WWW(string url) : this(url, null, null, 0) { }
        public WWW(string url, WWWForm form) : this(url, form, null, 0) { }

        WWW(string url, WWWForm form, string cacheFile, int version)
        {
            m_Url = url;
            Task.Run(() => Fetch(form, cacheFile, version));
        }

        // The cache file is named by a hash of the URL, its version kept beside it in "<hash>.version".
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // Any response is cached as raw bytes in a plain folder keyed by a hash of the URL,
            // unlike Unity, whose LoadFromCacheOrDownload keeps only asset bundles, in its own
            // cache.
            string folder = Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "WWW")).FullName;
            string key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            return new WWW(url, null, Path.Combine(folder, key), version);
        }

        async Task Fetch(WWWForm form, string cacheFile, int version)
        {
            try
            {
                string versionFile = cacheFile + ".version";
                if (cacheFile != null && File.Exists(cacheFile) && File.Exists(versionFile) && File.ReadAllText(versionFile) == version.ToString())
                    m_Bytes = File.ReadAllBytes(cacheFile);
                else
                {
                    int file = m_Url.IndexOf("file://", StringComparison.Ordinal);
                    if (m_Url.StartsWith("file://") || m_Url.StartsWith("jar:file://"))
                        m_Bytes = File.ReadAllBytes("/" + m_Url.Substring(file + "file://".Length).TrimStart('/'));
                    else
                        await Download(form);
                    if (cacheFile != null && m_Error == null)
                    {
                        File.WriteAllBytes(cacheFile, m_Bytes);
                        File.WriteAllText(versionFile, version.ToString());
                    }
                }
            }
            catch (Exception e) { m_Error = e.Message; }
            m_Done = true;
        }

        async Task Download(WWWForm form)
        {
            using (var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, m_Url))
            {
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                using (Stream body = await response.Content.ReadAsStreamAsync())
                {
                    m_Length = response.Content.Headers.ContentLength ?? -1;
                    var data = new MemoryStream();
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        m_Read += n;
                    }
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    m_Bytes = data.ToArray();
                }
            }
        }

        byte[] Data { get { return m_Done ? m_Bytes : null; } }

        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : m_Length > 0 ? (float)m_Read / m_Length : 0f; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return Data ?? new byte[0]; } }
        public string text { get { return AssetBundle.TextOf(bytes); } }
        public Texture2D texture { get { return Data == null ? null : AssetBundle.MakeTexture("", Data); } }
        public AudioClip audioClip
        {
            get { return Data == null ? null : AssetBundle.MakeClip(Path.GetFileNameWithoutExtension(m_Url.Split('?')[0]), Data); }
        }
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_BundleMade && Data != null) { m_Bundle = AssetBundle.FromBytes(Data); m_BundleMade = true; }
                return m_Bundle;
            }
        }

        // Frees the downloaded data; an asset bundle already taken from it stays loaded.
        public void Dispose() { m_Bytes = null; }

    }
}

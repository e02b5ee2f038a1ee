// Stand-in for the Unity engine's asset bundles (AssetBundle, AssetBundleCreateRequest): not the engine, and not
// its bundle format. A bundle here is a zip archive with one asset per entry, named by the entry's file name
// without extension: .json/.txt give a TextAsset, .wav an AudioClip, .png/.jpg a Texture2D, and .prefab a
// GameObject tree described in JSON:
//   {"name": "wolf", "active": true, "components": ["AudioSource"], "animation": {"idle": 2.0}, "children": [...]}
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // asset name -> (extension, bytes); null once unloaded
        Dictionary<string, KeyValuePair<string, byte[]>> m_Entries;
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        // The loaded bundles by their content: as in the engine, a bundle whose files are already loaded does not
        // load again until that one is unloaded.
        internal static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
        string m_Key;

        AssetBundle(Dictionary<string, KeyValuePair<string, byte[]>> entries) { m_Entries = entries; }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle bundle = File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null;
            if (bundle == null) Debug.LogError("Unable to open archive file: " + path);
            return new AssetBundleCreateRequest(bundle);
        }

        // The same asset comes back on every call, as in the engine.
        public Object LoadAsset(string name)
        {
            KeyValuePair<string, byte[]> entry;
            if (m_Entries == null || !m_Entries.TryGetValue(name, out entry)) return null;
            Object asset;
            if (!m_Loaded.TryGetValue(name, out asset)) m_Loaded[name] = asset = Make(name, entry.Key, entry.Value);
            return asset;
        }

        // As in the engine, the bundle is destroyed (it compares equal to null), and with true so are its loaded assets.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object asset in m_Loaded.Values) if (asset != null) Engine.DestroyNow(asset);
            m_Entries = null;
            m_Loaded.Clear();
            loaded.Remove(m_Key);
            destroyed = true;
        }

        // A bundle from the bytes of a zip archive; null when they are not one.
        internal static AssetBundle FromBytes(byte[] bytes)
        {
            string key = Convert.ToHexString(SHA256.HashData(bytes));
            if (loaded.ContainsKey(key))
            {
                Debug.LogError("The AssetBundle can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var entries = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.Name == "") continue; // a folder
                        var data = new MemoryStream();
                        using (Stream s = e.Open()) s.CopyTo(data);
                        entries[Path.GetFileNameWithoutExtension(e.Name)] =
                            new KeyValuePair<string, byte[]>(Path.GetExtension(e.Name).ToLowerInvariant(), data.ToArray());
                    }
            }
            catch (InvalidDataException) { return null; }
            return loaded[key] = new AssetBundle(entries) { m_Key = key };
        }

        static Object Make(string name, string extension, byte[] data)
        {
            switch (extension)
            {
                case ".json": case ".txt": return new TextAsset(TextOf(data)) { name = name };
                case ".wav": return MakeClip(name, data);
                case ".png": case ".jpg": return MakeTexture(name, data);
                case ".prefab": using (JsonDocument doc = JsonDocument.Parse(data)) return Build(doc.RootElement, name);
                default: return null;
            }
        }

        // UTF-8, without the byte order mark if there is one.
        internal static string TextOf(byte[] data) { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }

        // Length from the RIFF header: the data chunk's size over the fmt chunk's byte rate.
        internal static AudioClip MakeClip(string name, byte[] b)
        {
            int byteRate = 0;
            for (int pos = 12; pos + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos + 4));
                if (id == "fmt " && pos + 20 <= b.Length) byteRate = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos + 16));
                if (id == "data") return new AudioClip(name, byteRate > 0 ? (float)size / byteRate : 0);
                if (size < 0) break;
                pos += 8 + size + (size & 1);
            }
            return new AudioClip(name, 0);
        }

        // Width and height from a PNG's IHDR chunk; 0 x 0 for anything else.
        internal static Texture2D MakeTexture(string name, byte[] b)
        {
            bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
            return new Texture2D(png ? BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(16)) : 0,
                                 png ? BinaryPrimitives.ReadInt32BigEndian(b.AsSpan(20)) : 0) { name = name };
        }

        // A prefab's objects are assets: outside the scene, never awoken.
        static GameObject Build(JsonElement e, string defaultName)
        {
            JsonElement p;
            GameObject go = GameObject.Asset(e.TryGetProperty("name", out p) ? p.GetString() : defaultName);
            if (e.TryGetProperty("components", out p))
                foreach (JsonElement c in p.EnumerateArray()) go.AddComponent(ComponentType(c.GetString()));
            if (e.TryGetProperty("animation", out p))
            {
                var animation = (Animation)(go.GetComponent(typeof(Animation)) ?? go.AddComponent(typeof(Animation)));
                foreach (JsonProperty clip in p.EnumerateObject()) animation.AddClip(new AnimationClip(clip.Name, clip.Value.GetSingle()), clip.Name);
            }
            if (e.TryGetProperty("children", out p))
                foreach (JsonElement c in p.EnumerateArray()) Build(c, "GameObject").transform.SetParent(go.transform, false);
            if (e.TryGetProperty("active", out p)) go.SetActive(p.GetBoolean());
            return go;
        }

        // An engine type first, then a type of that plain name in any loaded assembly (the project's scripts).
        static Type ComponentType(string name)
        {
            Type t = typeof(AssetBundle).Assembly.GetType("UnityEngine." + name);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) if (t == null) t = a.GetType(name);
            if (t == null) throw new ArgumentException("No component type named '" + name + "' for a prefab");
            return t;
        }
    }

    // The file is read at once; as in the engine the request is done from a later frame on.
    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly int m_Frame = Time.frameCount;
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; private set; }
        public override bool isDone { get { return Time.frameCount > m_Frame; } }
    }
}

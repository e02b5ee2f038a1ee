using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets a fresh player with its own data folders, and the licence unpassed.
public abstract class PlayerTest : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("standin").FullName;

    // One server stand-in for the whole run, serving Content; the scripts' fixed host names reach it through
    // http_proxy, which .NET reads once, before the first request.
    protected static readonly string Content = Directory.CreateTempSubdirectory("content").FullName;
    protected static readonly StandInServer Server;

    static PlayerTest()
    {
        Server = new StandInServer(Content);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
    }

    protected PlayerTest()
    {
        Player.Echo = false;
        Player.Reset(Root);
        StaticVaule.isActive = false;
        StaticVaule.isPlay = true;
        StaticVaule.downcount = 0;
        StaticVaule.userinfo = null;
    }

    public virtual void Dispose() { Directory.Delete(Root, true); }

    protected static bool Logged(string text) { return Player.Log.Any(l => l.Contains(text)); }

    // A GameObject in the scene, with the given components, under parent when one is given.
    protected static GameObject Go(string name, GameObject parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    protected static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        return Go(name, parent, typeof(T)).GetComponent<T>();
    }

    // Sets the named public fields a scene gives its script; fields the class lacks are skipped.
    protected static void Set(object target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(target, value);
    }

    protected static object Get(object target, string field)
    {
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    // Calls a script's method as the engine or a UI event would, whatever its access.
    protected static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
    }

    // PCM WAV, 8 kHz mono 8-bit, of the given length.
    protected static byte[] Wav(float seconds)
    {
        int n = (int)(8000 * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
        w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n); w.Write(new byte[n]);
        return ms.ToArray();
    }

    // A bundle in the stand-in's format: a zip with one entry per asset; string content is written as UTF-8.
    protected static byte[] Bundle(params (string entry, object content)[] assets)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (entry, content) in assets)
                using (Stream s = zip.CreateEntry(entry).Open())
                {
                    byte[] bytes = content as byte[] ?? Encoding.UTF8.GetBytes((string)content);
                    s.Write(bytes, 0, bytes.Length);
                }
        return ms.ToArray();
    }

    // The UI button prefab the AR scenes copy: Button, id, AnimationClipName and a "Text" child.
    protected static GameObject ButtonPrefab()
    {
        GameObject btn = Go("btnObj", null, typeof(RectTransform), typeof(Button), typeof(id), typeof(AnimationClipName));
        Add<Text>("Text", btn);
        return btn;
    }

    // The script on its manager object as its scene holds it: values as given, every other empty object field
    // filled with a new scene object of its type, the button prefab for btnObj, a parent in every ModelParent slot.
    protected static T Scene<T>(params (string field, object value)[] values) where T : MonoBehaviour
    {
        GameObject manager = Go(typeof(T).Name);
        manager.SetActive(false);
        T script = manager.AddComponent<T>();
        Set(script, values);
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.GetValue(script) is Transform[] slots)
                for (int i = 0; i < slots.Length; i++) slots[i] = slots[i] ?? Go("ModelParent" + i).transform;
            else if (f.GetValue(script) != null) continue;
            else if (f.FieldType == typeof(GameObject)) f.SetValue(script, f.Name == "btnObj" ? ButtonPrefab() : Go(f.Name, null, typeof(RectTransform)));
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(script, Go(f.Name, null, f.FieldType).GetComponent(f.FieldType));
        }
        manager.SetActive(true);
        return script;
    }

    // Loads one asset from a bundle written to a file, as a scene's own assets are there from the start.
    protected AudioClip Clip(string name, float seconds)
    {
        string path = Path.Combine(Root, name + ".clip");
        File.WriteAllBytes(path, Bundle((name + ".wav", Wav(seconds))));
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        Player.RunUntil(() => request.isDone);
        AudioClip clip = request.assetBundle.LoadAsset(name) as AudioClip;
        request.assetBundle.Unload(false); // the same clip can be loaded again
        return clip;
    }

    protected static void Click(GameObject button) { button.GetComponent<Button>().onClick.Invoke(); }
}

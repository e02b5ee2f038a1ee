using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The AR category scenes A1–A12 on a package of their own models: the package, the scene, and the steps they share.
public abstract class ArTest : PlayerTest
{
    protected static readonly Vector3 Open = new Vector3(0, 600, 0);

    protected const string Off = ",\"active\":false";

    // What the user does once the first model is built, while the others still load.
    protected Action<MonoBehaviour> WhileLoading;

    // A prefab: name, extra JSON members, children; A("clip:seconds", ...) is its animation.
    protected static string P(string name, string extra = "", params string[] children)
    {
        return "{\"name\":\"" + name + "\"" + extra + ",\"children\":[" + string.Join(",", children) + "]}";
    }
    protected static string A(params string[] clips) { return ",\"animation\":{" + string.Join(",", clips.Select(c => "\"" + c.Replace(":", "\":"))) + "}"; }

    protected static List<GameObject> Models(object t) { return (List<GameObject>)Get(t, "mainModels"); }
    protected static Transform Field(object t, string name) { object v = Get(t, name); return v is GameObject g ? g.transform : ((Component)v).transform; }
    protected static Transform Slot(object t, int i) { return ((Transform[])Get(t, "ModelParent"))[i]; }
    protected static void Tap(Component picked) { Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked.gameObject }); }
    protected AudioClip[] Clips(string name, int n) { return Enumerable.Range(0, n).Select(k => Clip(name + k, 0.3f)).ToArray(); }

    // Puts the package (info entry per model, with the shot sound under the key the class reads; prefab, content
    // JSON c<i>, animator JSON an<i>, narration a<i>, shot s<i>) at persistentDataPath/x.assetbundle, opens the
    // scene and runs until every model is built.
    protected T Build<T>(string shotKey, string[] names, Func<string, string> prefab, params (string, object)[] fields) where T : MonoBehaviour
    {
        var assets = new List<(string, object)>();
        for (int i = 0; i < names.Length; i++)
            assets.AddRange(new (string, object)[] {
                (names[i] + ".prefab", prefab(names[i])), ("a" + i + ".wav", Wav(1)), ("s" + i + ".wav", Wav(0.5f)),
                ("c" + i + ".json", "[{\"ButName\":\"Food" + i + "\",\"Content\":\"Meat" + i + "\"},{\"ButName\":\"Home\",\"Content\":\"Woods\"}]"),
                ("an" + i + ".json", "[{\"ButName\":\"Run\",\"Content\":\"run\"}]") });
        assets.Add(("info.json", "[" + string.Join(",", names.Select((n, i) => "{\"name\":\"" + n + "\",\"contentjson\":\"c" + i +
            "\",\"animator\":\"an" + i + "\",\"audio\":\"a" + i + "\",\"direction\":\"right\"" +
            (shotKey == null ? "" : ",\"" + shotKey + "\":\"s" + i + "\"") + "}")) + "]"));
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "x.assetbundle"), Bundle(assets.ToArray()));
        Type tweenType = typeof(T).GetField("tp_TopWindows").FieldType; // uTools' or NGUI's
        var tween = (UITweener)Go("tp_TopWindows", null, tweenType).GetComponent(tweenType);
        tween.enabled = false;
        Set(tween, ("to", Open));
        Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
        Vuforia.CameraDevice.Instance.Start();
        T t = Scene<T>(new[] { ("fileName", (object)"x.assetbundle"), ("shotClip", Clip("shot", 0.3f)), ("tp_TopWindows", tween) }.Concat(fields).ToArray());
        float start = Time.time;
        Player.Frame();
        Assert.StartsWith("数据加载中:", ((Text)Get(t, "progressLabels")).text);
        Assert.False(Vuforia.CameraDevice.Instance.IsActive());
        if (WhileLoading != null)
        {
            Assert.True(Player.RunUntil(() => Models(t).Count == 1));
            WhileLoading(t);
        }
        Assert.True(Player.RunUntil(() => !((GameObject)Get(t, "Loading")).activeSelf));
        Assert.InRange(Time.time - start, 0.5f * (names.Length - 1), 0.5f * names.Length); // one model each 0.5 s
        Assert.True(Vuforia.CameraDevice.Instance.IsActive());
        Assert.Equal(1f, ((Image)Get(t, "loadingImage")).fillAmount);
        Assert.Equal(names.Length, Models(t).Count);
        for (int i = 0; i < names.Length; i++) Assert.Same(Slot(t, i), Models(t)[i].transform.parent);
        return t;
    }

    // Target found: narration and the scene's shot sound; the model's content buttons, the first opening the text
    // window with its Content.
    protected static void Found(MonoBehaviour t, int i)
    {
        Player.Sounds.Clear();
        Call(t, "GetModelMssage", i);
        Player.Frame();
        Assert.Equal(new[] { "a" + i, "shot" }, Player.Sounds);
        Assert.Equal("a" + i, ((AudioSource)Get(t, "m_Audio")).clip.name);
        Transform buttons = Field(t, "btnParent");
        Assert.Equal(new[] { "Food" + i, "Home" }, buttons.Cast<Transform>().Select(b => b.Find("Text").GetComponent<Text>().text));
        Click(buttons.GetChild(0).gameObject);
        Player.Run(1.1f);
        Assert.Equal("Meat" + i, ((Text)Get(t, "dataText")).text);
        Assert.Equal(Open, Field(t, "tp_TopWindows").localPosition);
        Player.Sounds.Clear();
    }

    // Target lost: the model waits under arParentTrans, on the "model" layer where the class sets it.
    protected static Transform Lost(MonoBehaviour t, int i, bool layer = false)
    {
        Call(t, "ModelLost", i);
        Transform m = Models(t)[i].transform;
        Assert.Same(Field(t, "arParentTrans"), m.parent);
        if (layer) Assert.All(m.GetComponentsInChildren<Transform>(), c => Assert.Equal(LayerMask.NameToLayer("model"), c.gameObject.layer));
        return m;
    }

    protected static void OnModel(MonoBehaviour t, GameObject label)
    {
        Assert.True(label.activeSelf);
        Call(t, "OnModel");
        Assert.False(label.activeSelf);
        Call(t, "OnModel");
        Assert.True(label.activeSelf);
    }

    // Found again puts every model back in its slot (layer Default); PlaySound replays the narration once it has
    // ended; the text window closes; BackMain loads "Load" and unloads the package.
    protected static void Close(MonoBehaviour t)
    {
        Call(t, "GetModelMssage", 1);
        for (int i = 0; i < Models(t).Count; i++) Assert.Same(Slot(t, i), Models(t)[i].transform.parent);
        Assert.All(Models(t), m => Assert.Equal(0, m.layer));
        Player.Run(1.1f);
        Player.Sounds.Clear();
        Call(t, "PlaySound");
        Assert.Equal(new[] { "a1" }, Player.Sounds);
        Call(t, "ButtonTopWindowsPlayReverse");
        Player.Run(1.1f);
        Assert.Equal(Vector3.zero, Field(t, "tp_TopWindows").localPosition);
        Player.AddScene("Load", () => Go("Menu"));
        Call(t, "BackMain");
        Player.Frame();
        Assert.Equal("Load", Player.Scene);
        Assert.True((AssetBundle)Get(t, "m_AssetBundle") == null);
    }
}

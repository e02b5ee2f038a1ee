using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A1–A6: the AR category scenes on a package of their own models; and the missing package for A1–A12.
public class ArTests1 : PlayerTest
{
    static readonly Vector3 Open = new Vector3(0, 600, 0);

    // A prefab: name, extra JSON members (an animation), children.
    static string P(string name, string extra = "", params string[] children)
    {
        return "{\"name\":\"" + name + "\"" + extra + ",\"children\":[" + string.Join(",", children) + "]}";
    }
    static string Anim(params string[] clips) { return ",\"animation\":{" + string.Join(",", clips.Select(c => "\"" + c + "\":1")) + "}"; }

    static List<GameObject> Models(object t) { return (List<GameObject>)Get(t, "mainModels"); }
    static Transform Field(object t, string name) { object v = Get(t, name); return v is GameObject g ? g.transform : ((Component)v).transform; }
    static Transform Slot(object t, int i) { return ((Transform[])Get(t, "ModelParent"))[i]; }

    // Puts the package (info entry per model, with the shot sound under the key the class reads; prefab, content
    // JSON c<i>, animator JSON an<i>, narration a<i>, shot s<i>) at persistentDataPath/x.assetbundle, opens the
    // scene and runs until every model is built.
    T Build<T>(string shotKey, string[] names, Func<string, string> prefab, params (string, object)[] fields) where T : MonoBehaviour
    {
        var assets = new List<(string, object)>();
        for (int i = 0; i < names.Length; i++)
            assets.AddRange(new (string, object)[] {
                (names[i] + ".prefab", prefab(names[i])), ("a" + i + ".wav", Wav(1)), ("s" + i + ".wav", Wav(0.5f)),
                ("c" + i + ".json", "[{\"ButName\":\"Food" + i + "\",\"Content\":\"Meat" + i + "\"},{\"ButName\":\"Home\",\"Content\":\"Woods\"}]"),
                ("an" + i + ".json", "[{\"ButName\":\"Run\",\"Content\":\"run\"}]") });
        assets.Add(("info.json", "[" + string.Join(",", names.Select((n, i) => "{\"name\":\"" + n + "\",\"contentjson\":\"c" + i +
            "\",\"animator\":\"an" + i + "\",\"audio\":\"a" + i + "\",\"" + shotKey + "\":\"s" + i + "\",\"direction\":\"right\"}")) + "]"));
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
    static void Found(MonoBehaviour t, int i)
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
    }

    // Target lost: the model waits under arParentTrans, on the "model" layer where the class sets it.
    static Transform Lost(MonoBehaviour t, int i, bool layer = false)
    {
        Call(t, "ModelLost", i);
        Transform m = Models(t)[i].transform;
        Assert.Same(Field(t, "arParentTrans"), m.parent);
        if (layer) Assert.All(m.GetComponentsInChildren<Transform>(), c => Assert.Equal(LayerMask.NameToLayer("model"), c.gameObject.layer));
        return m;
    }

    static void OnModel(MonoBehaviour t, GameObject label)
    {
        Assert.True(label.activeSelf);
        Call(t, "OnModel");
        Assert.False(label.activeSelf);
        Call(t, "OnModel");
        Assert.True(label.activeSelf);
    }

    // Found again puts every model back in its slot (layer Default); PlaySound replays the narration once it has
    // ended; the text window closes; BackMain loads "Load" and unloads the package.
    static void Close(MonoBehaviour t)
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

    // A1/A2: "run" from the animation button and from a tap, with the model's shot sound, back to idle in 2–4 s.
    T Animals<T>() where T : MonoBehaviour
    {
        T t = Build<T>("shotaudio", new[] { "wolf", "24huoshan" }, n => P(n, "", P("body", Anim("idle", "run")), P("label")));
        Found(t, 0);
        Animation body = Models(t)[0].transform.GetChild(0).GetComponent<Animation>();
        Transform anims = Field(t, "btnAnimatorParent");
        Assert.Equal("Run", anims.GetChild(0).Find("Text").GetComponent<Text>().text);
        foreach (Action act in new Action[] { () => Click(anims.GetChild(0).gameObject),
                                              () => Player.Raise("On_SimpleTap", new Gesture { pickedObject = body.gameObject }) })
        {
            Player.Sounds.Clear();
            act();
            Assert.True(body.IsPlaying("run"));
            Assert.Equal(new[] { "s0" }, Player.Sounds);
            Player.Run(1.9f);
            Assert.True(body.IsPlaying("run"));
            Player.Run(2.2f);
            Assert.True(body.IsPlaying("idle"));
        }
        OnModel(t, Lost(t, 0).GetChild(1).gameObject);
        return t;
    }

    [Fact]
    public void A1_AnimalDown()
    {
        var t = Animals<AnimalDown>();
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = Models(t)[1] });
        Assert.Single(Player.Roots, o => o.name == "Boom(Clone)");
        Assert.Equal(new[] { "s1" }, Player.Sounds);
        Close(t);
    }

    [Fact]
    public void A2_AnimalDown2() { Close(Animals<AnimalDown2>()); }

    [Fact]
    public void A3_PlantDown()
    {
        GameObject[] sky = Enumerable.Range(0, 4).Select(k => Go("sky" + k)).ToArray();
        var t = Build<PlantDown>("shot", new[] { "rose", "pine" }, n => P(n, "", P("stem", Anim("grow"))),
            ("skyObjs", sky), ("skyClips", Enumerable.Range(0, 4).Select(k => Clip("sky" + k, 0.5f)).ToArray()));
        Found(t, 0);
        GameObject rose = Models(t)[0];
        rose.transform.position = new Vector3(3, 0, 4);
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = rose });
        Assert.True(rose.transform.GetChild(0).GetComponent<Animation>().IsPlaying("grow"));
        GameObject shown = Assert.Single(sky, s => s.activeSelf);
        Assert.Equal(new[] { shown.name }, Player.Sounds);
        Assert.Equal(3f, shown.transform.position.x, 3);
        Assert.Equal(4f, shown.transform.position.z, 3);
        Lost(t, 0, true);
        Assert.DoesNotContain(sky, s => s.activeSelf);
        Close(t);
    }

    [Fact]
    public void A4_SeaDown()
    {
        var t = Build<SeaDown>("shotAudio", new[] { "shark", "4jushi" }, n => P(n, "", P("fish", "", P("BubblesUp")), P("label")));
        Assert.Null(Models(t)[1].transform.GetChild(0).GetComponent<SeftRotation>());
        Found(t, 0);
        Transform fish = Models(t)[0].transform.GetChild(0);
        GameObject bubbles = fish.Find("BubblesUp").gameObject;
        Assert.False(bubbles.activeSelf);
        float angle = fish.localEulerAngles.y;
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = fish.gameObject });
        Player.Run(0.5f);
        Assert.NotEqual(angle, fish.localEulerAngles.y, 1);
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Assert.True(bubbles.activeSelf);
        OnModel(t, Lost(t, 0).GetChild(1).gameObject);
        Assert.False(fish.GetComponent<SeftRotation>().isRot);
        Assert.False(bubbles.activeSelf);
        Close(t);
    }

    [Fact]
    public void A5_CosmosDown()
    {
        var t = Build<CosmosDown>("shotaudio", new[] { "earth", "moon" }, n => P(n, "", P("planet", Anim("up", "path"), P("Particle"))));
        Found(t, 0);
        Transform planet = Models(t)[0].transform.GetChild(0);
        GameObject particle = planet.Find("Particle").gameObject;
        Assert.True(planet.GetComponent<Animation>().IsPlaying("up"));
        Assert.False(particle.activeSelf);
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = planet.gameObject });
        Assert.True(planet.GetComponent<Animation>().IsPlaying("path"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Assert.True(particle.activeSelf);
        Lost(t, 0, true);
        Assert.True(planet.GetComponent<Animation>().IsPlaying("up"));
        Close(t);
    }

    [Fact]
    public void A6_TrafficDown()
    {
        // model / car / body / { label, drive (animated) / <name> (tapped, animated) / light }
        var t = Build<TrafficDown>("shotAudio", new[] { "bus", "1diaoche", "16motuoche" }, n =>
            P(n, "", P("car", "", P("body", "", P("label"), P("drive", Anim("Take 001"), P(n, Anim("go"), P("light")))))));
        Func<int, Transform> picked = i => Models(t)[i].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0);
        var shotAudio = (AudioSource)Get(t, "m_ShotAudio");
        Found(t, 0);
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(0).gameObject });
        Assert.True(picked(0).parent.GetComponent<Animation>().IsPlaying("Take 001"));
        Assert.True(picked(0).GetComponent<Animation>().IsPlaying("go"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Player.Run(1.1f);
        Assert.False(picked(0).parent.GetComponent<Animation>().isPlaying);
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(1).gameObject });
        Assert.True(picked(1).GetComponent<Animation>().IsPlaying("go"));
        Call(t, "GetModelMssage", 2);
        Player.Sounds.Clear();
        GameObject light = picked(2).GetChild(0).gameObject;
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(2).gameObject });
        Assert.False(light.activeSelf);
        Assert.False(shotAudio.isPlaying);
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(2).gameObject });
        Assert.True(light.activeSelf);
        Assert.Equal("s2", shotAudio.clip.name);
        Assert.Equal(new[] { "s2" }, Player.Sounds);
        OnModel(t, Lost(t, 2).GetChild(0).GetChild(0).GetChild(0).gameObject);
        Close(t);
    }

    // A missing package: each class of A1–A12 logs the failure and builds nothing; the loading page stays.
    [Fact]
    public void MissingPackage_BuildsNothing()
    {
        MethodInfo scene = typeof(PlayerTest).GetMethod("Scene", BindingFlags.NonPublic | BindingFlags.Static);
        foreach (Type type in new[] { typeof(AnimalDown), typeof(AnimalDown2), typeof(PlantDown), typeof(SeaDown), typeof(CosmosDown),
            typeof(TrafficDown), typeof(WeaponDown), typeof(WeiGuanDown), typeof(BuildingDown), typeof(SportDown), typeof(ShengHuoDown), typeof(AnQuanDown) })
        {
            Player.Reset(Root);
            object t = scene.MakeGenericMethod(type).Invoke(null, new object[] { new[] { ("fileName", (object)"x.assetbundle") } });
            Player.Run(1);
            Assert.True(Logged("Failed to load AssetBundle!"), type.Name);
            Assert.Empty(Models(t));
            Assert.True(((GameObject)Get(t, "Loading")).activeSelf);
        }
    }
}

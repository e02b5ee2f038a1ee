using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A7–A12: the AR category scenes on a package of their own models.
public class ArTests2 : PlayerTest
{
    static readonly Vector3 Open = new Vector3(0, 600, 0);
    const string Off = ",\"active\":false";

    // A prefab: name, extra JSON members, children; A("clip:seconds", ...) is its animation.
    static string P(string name, string extra = "", params string[] children)
    {
        return "{\"name\":\"" + name + "\"" + extra + ",\"children\":[" + string.Join(",", children) + "]}";
    }
    static string A(params string[] clips) { return ",\"animation\":{" + string.Join(",", clips.Select(c => "\"" + c.Replace(":", "\":"))) + "}"; }

    static List<GameObject> Models(object t) { return (List<GameObject>)Get(t, "mainModels"); }
    static Transform Field(object t, string name) { object v = Get(t, name); return v is GameObject g ? g.transform : ((Component)v).transform; }
    static Transform Slot(object t, int i) { return ((Transform[])Get(t, "ModelParent"))[i]; }
    static void Tap(Component picked) { Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked.gameObject }); }
    AudioClip[] Clips(string name, int n) { return Enumerable.Range(0, n).Select(k => Clip(name + k, 0.3f)).ToArray(); }

    // The package at persistentDataPath/x.assetbundle: per model i its prefab, content JSON c<i>, narration a<i> and,
    // under the key the class reads (if any), shot sound s<i>. Opens the scene and runs until every model is built.
    T Build<T>(string shotKey, string[] names, Func<string, string> prefab, params (string, object)[] fields) where T : MonoBehaviour
    {
        var assets = new List<(string, object)>();
        for (int i = 0; i < names.Length; i++)
            assets.AddRange(new (string, object)[] { (names[i] + ".prefab", prefab(names[i])), ("a" + i + ".wav", Wav(1)), ("s" + i + ".wav", Wav(0.5f)),
                ("c" + i + ".json", "[{\"ButName\":\"Use" + i + "\",\"Content\":\"Text" + i + "\"},{\"ButName\":\"More\",\"Content\":\"Rest\"}]") });
        assets.Add(("info.json", "[" + string.Join(",", names.Select((n, i) => "{\"name\":\"" + n + "\",\"contentjson\":\"c" + i + "\",\"audio\":\"a" + i +
            "\"" + (shotKey == null ? "" : ",\"" + shotKey + "\":\"s" + i + "\"") + "}")) + "]"));
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "x.assetbundle"), Bundle(assets.ToArray()));
        Type tweenType = typeof(T).GetField("tp_TopWindows").FieldType;
        var tween = (UITweener)Go("tp_TopWindows", null, tweenType).GetComponent(tweenType);
        tween.enabled = false;
        Set(tween, ("to", Open));
        T t = Scene<T>(new[] { ("fileName", (object)"x.assetbundle"), ("shotClip", Clip("shot", 0.3f)), ("tp_TopWindows", tween) }.Concat(fields).ToArray());
        Player.Frame();
        Assert.StartsWith("数据加载中:", ((Text)Get(t, "progressLabels")).text);
        Assert.False(Vuforia.CameraDevice.Instance.IsActive());
        Assert.True(Player.RunUntil(() => !((GameObject)Get(t, "Loading")).activeSelf));
        Assert.True(Vuforia.CameraDevice.Instance.IsActive());
        Assert.Equal(1f, ((Image)Get(t, "loadingImage")).fillAmount);
        Assert.Equal(names.Length, Models(t).Count);
        for (int i = 0; i < names.Length; i++) Assert.Same(Slot(t, i), Models(t)[i].transform.parent);
        return t;
    }

    // Target found: narration and the shot sound; the model's content buttons, the first opening the text window.
    static void Found(MonoBehaviour t, int i)
    {
        Call(t, "GetModelMssage", i);
        Player.Frame();
        Assert.Equal(new[] { "a" + i, "shot" }, Player.Sounds.TakeLast(2));
        Assert.Equal("a" + i, ((AudioSource)Get(t, "m_Audio")).clip.name);
        Transform buttons = Field(t, "btnParent");
        Assert.Equal(new[] { "Use" + i, "More" }, buttons.Cast<Transform>().Select(b => b.Find("Text").GetComponent<Text>().text));
        Click(buttons.GetChild(0).gameObject);
        Player.Run(1.1f);
        Assert.Equal("Text" + i, ((Text)Get(t, "dataText")).text);
        Assert.Equal(Open, Field(t, "tp_TopWindows").localPosition);
        Player.Sounds.Clear();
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

    static int Count(string name) { return Player.Roots.Count(o => o.name == name); }

    [Fact]
    public void A7_WeaponDown()
    {
        // weapon / { dx (label), launcher (animated) / rocket }
        var t = Build<WeaponDown>("shotAudio", new[] { "tank", "jet" }, n => P(n, "", P("dx"), P("launcher", A("Take 001:1"), P("rocket"))), ("BoomObj", Go("Boom")));
        Found(t, 0);
        Transform tank = Models(t)[0].transform, rocket = tank.GetChild(1).GetChild(0);
        Animation launcher = rocket.parent.GetComponent<Animation>();
        rocket.localPosition = Vector3.one;
        Tap(rocket);
        Assert.True(launcher.IsPlaying("Take 001"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Player.Run(1f);
        Assert.False(launcher.isPlaying);
        Assert.Equal(new Vector3(-0.3072758f, 0, 0.1633253f), rocket.localPosition);
        tank.position = new Vector3(3, 2, 4);
        Tap(tank);
        Assert.Equal(new Vector3(3, 0, 4), Player.Roots.Single(o => o.name == "Boom(Clone)").transform.position);
        Assert.Equal(new[] { "s0", "s0" }, Player.Sounds);
        OnModel(t, Lost(t, 0).GetChild(0).gameObject);
        Assert.Equal(Vector3.one / 3, tank.localScale);
        Close(t);
    }

    [Fact]
    public void A8_WeiGuanDown()
    {
        GameObject[] sky = Enumerable.Range(0, 4).Select(k => Go("sky" + k)).ToArray();
        foreach (GameObject s in sky) s.SetActive(false);
        // insect / body (animated) / wing / insect (idle, fly)
        var t = Build<WeiGuanDown>("shotaudio", new[] { "11zhiliao", "bee" }, n => P(n, "", P("body", A("Take 001:2"), P("wing", "", P("inner", A("idle:1", "fly:1"))))),
            ("skyObjs", sky), ("skyClips", Clips("sky", 4)));
        Found(t, 1);
        Transform bee = Models(t)[1].transform, wing = bee.GetChild(0).GetChild(0);
        Animation body = bee.GetChild(0).GetComponent<Animation>(), inner = wing.GetChild(0).GetComponent<Animation>();
        Assert.True(inner.IsPlaying("idle"));
        bee.position = new Vector3(3, 2, 4);
        Tap(bee);
        Assert.True(body.IsPlaying("Take 001"));
        Assert.True(inner.IsPlaying("fly"));
        GameObject shown = Assert.Single(sky, s => s.activeSelf);
        Assert.Equal(new[] { "s1", shown.name }, Player.Sounds);
        Assert.Equal(3f, shown.transform.position.x, 3);
        Assert.Equal(4f, shown.transform.position.z, 3);
        Player.Run(1.1f);
        Assert.True(inner.IsPlaying("idle"));
        Tap(Models(t)[0].transform); // "11zhiliao" does not fly
        Assert.False(Models(t)[0].transform.GetChild(0).GetComponent<Animation>().isPlaying);
        wing.localPosition = Vector3.one;
        Lost(t, 1);
        Assert.DoesNotContain(sky, s => s.activeSelf);
        Call(t, "GetModelMssage", 1);
        Assert.Equal(Vector3.zero, wing.localPosition);
        Close(t);
    }

    [Fact]
    public void A9_BuildingDown()
    {
        // building / house / { door (animated), label }
        var t = Build<BuildingDown>(null, new[] { "tower", "bridge" }, n => P(n, "", P("house", "", P("door", A("open:1")), P("label", Off))), ("clickClips", Clips("k", 2)));
        Found(t, 0);
        Transform tower = Models(t)[0].transform;
        Tap(tower);
        Assert.True(tower.GetChild(0).GetChild(0).GetComponent<Animation>().IsPlaying("open"));
        Assert.Contains(Assert.Single(Player.Sounds), new[] { "k0", "k1" });
        OnModel(t, Lost(t, 0, true).GetChild(0).GetChild(1).gameObject);
        Close(t);
    }

    [Fact]
    public void A10_SportDown()
    {
        // sport / { player (animated), ball, label }
        var t = Build<SportDown>(null, new[] { "football", "tennis" }, n => P(n, "", P("player", A("kick:1")), P("ball"), P("label", Off)), ("clickClips", Clips("k", 2)));
        Found(t, 0);
        Transform ball = Models(t)[0].transform;
        Tap(ball);
        Assert.True(ball.GetChild(0).GetComponent<Animation>().IsPlaying("kick"));
        Assert.Contains(Assert.Single(Player.Sounds), new[] { "k0", "k1" });
        OnModel(t, Lost(t, 0, true).GetChild(2).gameObject);
        Close(t);
    }

    [Fact]
    public void A11_ShengHuoDown()
    {
        // thing / { toy (tiao, gun), label }
        var t = Build<ShengHuoDown>(null, new[] { "cup", "lamp" }, n => P(n, "", P("toy", A("tiao:1", "gun:1")), P("label", Off)), ("clickClips", Clips("k", 2)));
        Found(t, 0);
        Transform cup = Models(t)[0].transform, toy = cup.GetChild(0);
        Assert.True(toy.GetComponent<Animation>().IsPlaying("tiao"));
        Tap(cup);
        Assert.True(toy.GetComponent<Animation>().IsPlaying("gun"));
        Assert.Contains(Assert.Single(Player.Sounds), new[] { "k0", "k1" });
        toy.localPosition = Vector3.one;
        OnModel(t, Lost(t, 0, true).GetChild(1).gameObject);
        Assert.False(toy.GetComponent<Animation>().isPlaying);
        Assert.Equal(Vector3.zero, toy.localPosition);
        Close(t);
    }

    [Fact]
    public void A12_AnQuanDown()
    {
        // item / body (animated) / pipe / { x, water }
        var t = Build<AnQuanDown>("shotAudio", new[] { "4xiaofangshuan", "8shandian" }, n => P(n, "", P("body", A("Take 001:1"), P("pipe", "", P("x"), P("water")))),
            ("Boom", Go("Boom")), ("BoomObj", Go("Strike")));
        Found(t, 0);
        Transform hydrant = Models(t)[0].transform;
        GameObject water = hydrant.GetChild(0).GetChild(0).GetChild(1).gameObject;
        hydrant.position = new Vector3(3, 2, 4);
        Tap(hydrant);
        Assert.True(hydrant.GetChild(0).GetComponent<Animation>().IsPlaying("Take 001"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Assert.Equal(new Vector3(3, 0, 4), Player.Roots.Single(o => o.name == "Boom(Clone)").transform.position);
        Assert.False(water.activeSelf);
        Tap(hydrant);
        Assert.True(water.activeSelf);
        Found(t, 1);
        Tap(Models(t)[1].transform);
        Assert.Equal(new[] { "s1" }, Player.Sounds);
        Assert.Equal(3, Count("Boom(Clone)"));
        Assert.Equal(1, Count("Strike(Clone)"));
        Lost(t, 1);
        Close(t);
    }
}

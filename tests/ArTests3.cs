using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A13–A17: StartInfo + Swipe1, StartInfoSea1 + SwipeSea1, StartInfoWeiGuan + Swipe2, AnimalDown1, WindowsSetting.
public class ArTests3 : PlayerTest
{
    const string Url = "http://assets.example:8080/u3dtest/ABs/";

    static string Q(string json) { return json.Replace('\'', '"'); }

    // One prefab per name (child 0 "npc" with idle/run, child 1 "label"); its info entry with every key the classes
    // read; content JSON c<i> (Food<i>/Meat<i>, Home/Woods), animator JSON an<i> (Run/run); WAVs a<i> 1 s, s<i> 0.5 s.
    static byte[] Pack(params string[] names)
    {
        var assets = new List<(string, object)>();
        var info = names.Select((n, i) => Q($"{{'name':'{n}','contentjson':'c{i}','animaljson':'an{i}','animator':'an{i}','audio':'a{i}','shout':'s{i}','shotaudio':'s{i}','direction':'right'}}"));
        assets.Add(("info.json", "[" + string.Join(",", info) + "]"));
        for (int i = 0; i < names.Length; i++)
        {
            assets.Add((names[i] + ".prefab", Q($"{{'name':'{names[i]}','children':[{{'name':'npc','animation':{{'idle':9,'run':9}}}},{{'name':'label'}}]}}")));
            assets.Add(($"c{i}.json", Q($"[{{'ButName':'Food{i}','Content':'Meat{i}'}},{{'ButName':'Home','Content':'Woods'}}]")));
            assets.Add(($"an{i}.json", Q("[{'ButName':'Run','Content':'run'}]")));
            assets.Add(($"a{i}.wav", Wav(1)));
            assets.Add(($"s{i}.wav", Wav(0.5f)));
        }
        return Bundle(assets.ToArray());
    }

    static string[] Texts(object parent)
    {
        return ((GameObject)parent).transform.Cast<Transform>().Select(t => t.Find("Text").GetComponent<Text>().text).ToArray();
    }

    static TweenPosition Tween() { var tp = Add<TweenPosition>("tp_TopWindows"); tp.to = new Vector3(0, -300, 0); tp.enabled = false; return tp; }

    // The AR scene: the package on the content server at path, two targets each holding ModelParent[i] and the swipe
    // component (set up, disabled until its target is found); frames run until both models are built.
    static (T, S[]) ArScene<T, S>(string path, params (string, object)[] fields) where T : MonoBehaviour where S : MonoBehaviour
    {
        string file = Path.Combine(Content, "u3dtest/ABs", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, Pack("shark", "4jushi"));
        Player.AddScene("Load", () => { });
        GameObject[] targets = { Go("target0"), Go("target1") };
        Transform[] slots = targets.Select(t => Go("ModelParent", t).transform).ToArray();
        T s = Scene<T>(fields.Concat(new (string, object)[] { ("ModelParent", slots), ("tp_TopWindows", Tween()) }).ToArray());
        S[] swipes = targets.Select((t, i) =>
        {
            t.SetActive(false);
            S w = t.AddComponent<S>();
            Set(w, ("modelID", i), ("m_startInfo", s));
            w.enabled = false;
            t.SetActive(true);
            return w;
        }).ToArray();
        Assert.True(Player.RunUntil(() => ((List<GameObject>)Get(s, "mainModels")).Count == 2));
        return (s, swipes);
    }

    // What every StartInfo class does: found → narration and content buttons, a content button → its text in the
    // window, then `found` (the class's own checks), lost → under arParentTrans on "model", the other target found →
    // every model back in its slot, OnModel, PlaySound, closing the window and BackMain.
    static void Common(MonoBehaviour s, Behaviour[] swipes, Action<List<GameObject>> found)
    {
        var models = (List<GameObject>)Get(s, "mainModels");
        Assert.Equal(new[] { "shark(Clone)", "4jushi(Clone)" }, models.Select(m => m.name));
        Player.Sounds.Clear();
        swipes[0].enabled = true;
        Assert.Equal(new[] { "a0" }, Player.Sounds);
        Assert.Equal(new[] { "Food0", "Home" }, Texts(Get(s, "btnParent")));
        var tp = (TweenPosition)Get(s, "tp_TopWindows");
        Click(((GameObject)Get(s, "btnParent")).transform.GetChild(0).gameObject);
        Assert.Equal("Meat0", ((Text)Get(s, "dataText")).text);
        Player.Run(1.1f);
        Assert.Equal(tp.to, tp.transform.localPosition);
        found(models);

        Call(swipes[0], "OnModelLost");
        swipes[0].enabled = false;
        var ar = (Transform)Get(s, "arParentTrans");
        Assert.Same(ar, models[0].transform.parent);
        Assert.All(models[0].GetComponentsInChildren<Transform>(), t => Assert.Equal(8, t.gameObject.layer));

        Player.Sounds.Clear();
        swipes[1].enabled = true;
        Player.Frame();
        Assert.Equal(new[] { "a1" }, Player.Sounds);
        Assert.Equal(new[] { "Food1", "Home" }, Texts(Get(s, "btnParent")));
        Assert.Equal(swipes[0].transform, models[0].transform.parent.parent);
        Assert.Equal(0.2f, models[0].transform.localScale.x, 4);
        Assert.Equal(0, models[0].transform.GetChild(0).gameObject.layer);

        Toggles(() => Call(s, "OnModel"), models[1].transform.GetChild(1).gameObject);
        Call(s, "PlaySound");
        Player.Run(1.1f);
        Call(s, "PlaySound");
        Assert.Equal(new[] { "a1", "a1" }, Player.Sounds);
        Call(s, "ButtonTopWindowsPlayReverse");
        Player.Run(1.1f);
        Assert.Equal(tp.from, tp.transform.localPosition);

        Call(s, "BackMain");
        Player.Frame();
        Assert.Equal("Load", Player.Scene);
        Assert.True((AssetBundle)Get(s, "m_AssetBundle") == null);
    }

    // OnModel hides the label, then shows it again.
    static void Toggles(Action onModel, GameObject label)
    {
        onModel();
        Assert.False(label.activeSelf);
        onModel();
        Assert.True(label.activeSelf);
    }

    static void Pinch(string e, float delta) { Player.Raise(e, new Gesture { deltaPinch = delta }); }

    [Fact]
    public void A13_StartInfo_Swipe1()
    {
        var (s, swipes) = ArScene<StartInfo, Swipe1>("ar3-startinfo.assetbundle", ("urlstring", Url + "ar3-startinfo.assetbundle"));
        Assert.Single(Directory.GetFiles(Path.Combine(Application.temporaryCachePath, "WWW"), "*.version"));
        Common(s, swipes, models =>
        {
            // An animation button plays its clip, then idle 2–4 s later.
            Assert.Equal(new[] { "Run" }, Texts(s.btnAnimatorParent));
            Animation anim = models[0].transform.GetChild(0).GetComponent<Animation>();
            Click(s.btnAnimatorParent.transform.GetChild(0).gameObject);
            Assert.True(anim.IsPlaying("run"));
            Player.Run(1.9f);
            Assert.True(anim.IsPlaying("run"));
            Player.Run(2.2f);
            Assert.True(anim.IsPlaying("idle"));

            // A tap on "npc" plays the shout; on anything else, nothing.
            Player.Sounds.Clear();
            Player.Raise("On_SimpleTap", new Gesture { pickedObject = models[0].transform.GetChild(1).gameObject });
            Player.Raise("On_SimpleTap", new Gesture { pickedObject = models[0].transform.GetChild(0).gameObject });
            Assert.Equal(new[] { "s0" }, Player.Sounds);

            // Pinch out then in (0.02 s frame × 100 × 0.07): the found target grows and shrinks, the other stays.
            Pinch("On_PinchOut", 100);
            Assert.Equal(1.14f, swipes[0].transform.localScale.z, 4);
            Pinch("On_PinchIn", 100);
            Assert.Equal(1f, swipes[0].transform.localScale.y, 4);
            Assert.Equal(Vector3.one, swipes[1].transform.localScale);
        });
    }

    [Fact]
    public void A13_Swipe1_PinchInFloor()
    {
        var (_, swipes) = ArScene<StartInfo, Swipe1>("ar3-startinfo.assetbundle", ("urlstring", Url + "ar3-startinfo.assetbundle"));
        swipes[0].enabled = true;
        // Steps of 0.042: shrinking goes on while x >= 0.3, so it ends one step past it, at 0.286, and stays there.
        for (int i = 0; i < 20; i++) Pinch("On_PinchIn", 30);
        Assert.Equal(0.286f, swipes[0].transform.localScale.x, 4);
        Pinch("On_PinchOut", 30);
        Assert.Equal(0.328f, swipes[0].transform.localScale.x, 4);
        Pinch("On_PinchIn", 30);
        Pinch("On_PinchIn", 30);
        Assert.Equal(new Vector3(0.286f, 0.286f, 0.286f), swipes[0].transform.localScale);
    }

    [Fact]
    public void A14_StartInfoSea1_SwipeSea1()
    {
        var (s, swipes) = ArScene<StartInfoSea1, SwipeSea1>("ar3-sea.assetbundle", ("urlstring", Url + "ar3-sea.assetbundle"));
        Common(s, swipes, models =>
        {
            // A tap turns the model's SeftRotation child; "4jushi" has none and stays still.
            Transform shark = models[0].transform.GetChild(0), jushi = models[1].transform.GetChild(0);
            Assert.Null(jushi.GetComponent<SeftRotation>());
            Player.Raise("On_SimpleTap", new Gesture { pickedObject = jushi.gameObject });
            Player.Raise("On_SimpleTap", new Gesture { pickedObject = shark.gameObject });
            Player.Run(0.5f);
            Assert.InRange(shark.localEulerAngles.y, 20f, 30f);
            Assert.Equal(0f, jushi.localEulerAngles.y);

            Pinch("On_PinchOut", 100);
            Assert.Equal(1.14f, swipes[0].transform.localScale.x, 4);
        });
    }

    [Fact]
    public void A15_StartInfoWeiGuan_Swipe2()
    {
        var (s, swipes) = ArScene<StartInfoWeiGuan, Swipe2>("weiguan.assetbundle");
        // Left scaled and turned by earlier pinches: found resets both.
        swipes[0].transform.localScale = Vector3.one * 2;
        swipes[0].transform.localRotation = Quaternion.Euler(0, 90, 0);
        Common(s, swipes, models =>
        {
            Assert.Equal(Vector3.one, swipes[0].transform.localScale);
            Assert.Equal(0f, swipes[0].transform.localEulerAngles.y);
            Pinch("On_PinchOut", 100);
            Assert.Equal(1.14f, swipes[0].transform.localScale.x, 4);
        });
    }

    [Fact]
    public void A16_AnimalDown1()
    {
        string[] names = Enumerable.Range(0, 12).Select(i => "m" + i).ToArray();
        // On Android (the player's platform) the streaming assets path is a jar:file:// URL.
        File.WriteAllBytes(Path.Combine(Root, "streaming", "yeshengdongwu.assetbundle"), Pack(names));
        AnimalDown1 s = Scene<AnimalDown1>();
        s.loadStart();
        Assert.True(Player.RunUntil(() => s.mainModels.Count == 12));
        Assert.Equal("数据分解中:", s.progressLabels.text);
        Assert.InRange(Time.time, 5.5f, 6.5f);

        // Named after their entries, at 0.15 scale; x = index in a row of ten, and the row (z) goes up after models 0, 10, 20...
        Assert.Equal(names, s.mainModels.Select(m => m.name));
        Assert.Equal(new[] { 0f, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, s.mainModels.Select(m => m.transform.localPosition.z));
        Assert.Equal(Enumerable.Range(0, 12).Select(i => (float)(i % 10)), s.mainModels.Select(m => m.transform.localPosition.x));
        Assert.All(s.mainModels, m => Assert.Equal(0.15f, m.transform.localScale.x, 4));
        AnimalInfo info = s.mainModels[1].GetComponent<AnimalInfo>();
        Assert.Equal(("a1", "s1", "c1", "run"), (info.m_Clip.name, info.m_ShotClip.name, info.m_Content, info.animationClipName.Single()));
        Assert.Same(s.mainModels[1].transform.GetChild(0).GetComponent<Animation>(), info.m_Animation);
        Assert.NotNull(s.mainModels[1].GetComponent<AudioSource>());

        // OnModel toggles the first model's label.
        Toggles(s.OnModel, s.mainModels[0].transform.GetChild(1).gameObject);
    }

    [Fact]
    public void A17_WindowsSetting()
    {
        Player.Platform = RuntimePlatform.IPhonePlayer; // streaming assets are plain files there
        string dir = Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "arjson")).FullName;
        File.WriteAllText(Path.Combine(dir, "wolf.json"), Q("[{'ButName':'Food','Content':'Meat'},{'ButName':'Home','Content':'Woods'}]"));
        File.WriteAllText(Path.Combine(dir, "wolfAnim.json"), Q("[{'ButName':'Run','Content':'run'}]"));
        // The model, as the scene holds it: a body with idle (9 s) and run (2 s) cycling idle, and a label.
        File.WriteAllBytes(Path.Combine(Root, "wolf.b"), Bundle(("wolf.prefab", Q("{'children':[{'name':'body','animation':{'idle':9,'run':2}},{'name':'label'}]}"))));
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Root, "wolf.b"));
        Player.RunUntil(() => request.isDone);
        GameObject wolf = UnityEngine.Object.Instantiate((GameObject)request.assetBundle.LoadAsset("wolf"));
        Animation anim = wolf.transform.GetChild(0).GetComponent<Animation>();
        RandIdleAnimaton idle = anim.gameObject.AddComponent<RandIdleAnimaton>();
        (idle.animation, idle.clips) = (anim, new[] { anim.clip });
        GameObject label = wolf.transform.GetChild(1).gameObject;

        WindowsSetting s = Scene<WindowsSetting>(("jsonContent", "wolf.json"), ("jsonAnimation", "wolfAnim.json"), ("m_Animation", anim),
            ("Model", label), ("clip", Clip("wolf", 1)), ("tp_TopWindows", Tween()));
        s.gameObject.AddComponent<AudioSource>();
        Player.Sounds.Clear();
        Player.Frame();
        Assert.Equal(new[] { "wolf" }, Player.Sounds);
        Assert.Equal(new[] { "Food", "Home" }, Texts(s.btnParent));
        Assert.Equal(new[] { "Run" }, Texts(s.btnAnimatorParent));
        Assert.False(s.textObj.activeSelf);
        Assert.True(anim.IsPlaying("idle"));

        Click(s.btnParent.transform.GetChild(1).gameObject);
        Assert.Equal("Woods", s.dataText.text);
        Player.Run(1.1f);
        Assert.Equal(s.tp_TopWindows.to, s.tp_TopWindows.transform.localPosition);
        s.ButtonTopWindowsPlayReverse();
        Player.Run(1.1f);
        Assert.Equal(s.tp_TopWindows.from, s.tp_TopWindows.transform.localPosition);

        // The animation button stops the idle cycle (due 11–14 s after Start), plays run for 2 s, waits 2–5 s, then idles.
        Click(s.btnAnimatorParent.transform.GetChild(0).gameObject);
        Assert.True(anim.IsPlaying("run"));
        Player.Run(1.9f);
        Assert.True(anim.IsPlaying("run"));
        Player.Run(5.2f);
        Assert.True(anim.IsPlaying("idle"));

        Toggles(s.OnModel, label);
        Player.Sounds.Clear();
        s.PlaySound();
        Assert.Equal(new[] { "wolf" }, Player.Sounds);

        // On Android the JSON files are inside the package, out of reach of file reads: no buttons, Start goes on.
        Player.Platform = RuntimePlatform.Android;
        WindowsSetting apk = Scene<WindowsSetting>(("jsonContent", "wolf.json"), ("jsonAnimation", "wolfAnim.json"), ("m_Animation", anim));
        Player.Frame();
        Assert.Empty(Texts(apk.btnParent));
        Assert.Empty(Texts(apk.btnAnimatorParent));
        Assert.False(apk.textObj.activeSelf);
    }
}

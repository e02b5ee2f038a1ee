/*
 * Tests the first six AR category scene classes by building each from a generated package of named
 * models, marking targets found or lost, and raising taps, clicks and frames through Player. Most
 * tests follow the same order: Build, Found on a target, the interactions with their animation and
 * sound checks, then Lost, OnModel on a label and Close. Player.Sounds collects the names of the
 * clips played, and it is cleared before an interaction so the assertions see only that step's
 * sounds. The last test hands all twelve scene classes a package that cannot load.
 */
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
public class ArTests1 : ArTest
{
    // A1/A2: "run" from the animation button and from a tap, with the model's shot sound, back to idle once the
    // 2 s clip has played once or twice; a tap while models still load leaves the loading going.
    T Animals<T>() where T : MonoBehaviour
    {
        // Set before Build so it runs while the models load, tapping the first model's child 0.
        WhileLoading = t => Tap(Models(t)[0].transform.GetChild(0));
        // Child 0 of each model is the animated body and child 1 the label, the order that
        // GetChild(0) and GetChild(1) below rely on.
        T t = Build<T>("shotaudio", new[] { "wolf", "24huoshan" }, n => P(n, "", P("body", A("idle:9", "run:2")), P("label")));
        Found(t, 0);
        Animation body = Models(t)[0].transform.GetChild(0).GetComponent<Animation>();
        Transform anims = Field(t, "btnAnimatorParent");
        Assert.Equal("Run", anims.GetChild(0).Find("Text").GetComponent<Text>().text);
        // The same checks run twice, once for the animation button and once for a tap on the body;
        // sounds are cleared first so each pass expects only its own s0.
        foreach (Action act in new Action[] { () => Click(anims.GetChild(0).gameObject),
                                              () => Player.Raise("On_SimpleTap", new Gesture { pickedObject = body.gameObject }) })
        {
            Player.Sounds.Clear();
            act();
            Assert.True(body.IsPlaying("run"));
            Assert.Equal(new[] { "s0" }, Player.Sounds);
            // 1.9 s in, run is still playing; after a further 2.2 s, 4.1 s in all, the body is
            // back on idle.
            Player.Run(1.9f);
            Assert.True(body.IsPlaying("run"));
            Player.Run(2.2f);
            Assert.True(body.IsPlaying("idle"));
        }
        // The transform returned for lost target 0 has the label as child 1, and that label is
        // handed to OnModel.
        OnModel(t, Lost(t, 0).GetChild(1).gameObject);
        return t;
    }

    [Fact]
    public void A1_AnimalDown()
    {
        var t = Animals<AnimalDown>();
        Player.Sounds.Clear();
        // A tap on the second model rather than the first spawns one Boom clone and plays that
        // model's s1.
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
        // Each of the four sky objects has a clip of the same name, so the one active sky can be
        // matched to the sound that was played.
        GameObject[] sky = Enumerable.Range(0, 4).Select(k => Go("sky" + k)).ToArray();
        var t = Build<PlantDown>("shot", new[] { "rose", "pine" }, n => P(n, "", P("stem", A("grow:1"))),
            ("skyObjs", sky), ("skyClips", Enumerable.Range(0, 4).Select(k => Clip("sky" + k, 0.5f)).ToArray()));
        Found(t, 0);
        GameObject rose = Models(t)[0];
        // Moved to (3, 0, 4) so the shown sky's x and z can be checked against it.
        rose.transform.position = new Vector3(3, 0, 4);
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = rose });
        Assert.True(rose.transform.GetChild(0).GetComponent<Animation>().IsPlaying("grow"));
        GameObject shown = Assert.Single(sky, s => s.activeSelf);
        Assert.Equal(new[] { shown.name }, Player.Sounds);
        Assert.Equal(3f, shown.transform.position.x, 3);
        Assert.Equal(4f, shown.transform.position.z, 3);
        Lost(t, 0, true);
        // After Lost, no sky object is left active.
        Assert.DoesNotContain(sky, s => s.activeSelf);
        Close(t);
    }

    [Fact]
    public void A4_SeaDown()
    {
        var t = Build<SeaDown>("shotAudio", new[] { "shark", "4jushi" }, n => P(n, "", P("fish", "", P("BubblesUp")), P("label")));
        // Only the first model has a SeftRotation on its fish, and this already holds before any
        // target is found.
        Assert.Null(Models(t)[1].transform.GetChild(0).GetComponent<SeftRotation>());
        Found(t, 0);
        Transform fish = Models(t)[0].transform.GetChild(0);
        GameObject bubbles = fish.Find("BubblesUp").gameObject;
        Assert.False(bubbles.activeSelf);
        // The yaw before the tap; half a second after the tap it must differ at one decimal place.
        float angle = fish.localEulerAngles.y;
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = fish.gameObject });
        Player.Run(0.5f);
        Assert.NotEqual(angle, fish.localEulerAngles.y, 1);
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Assert.True(bubbles.activeSelf);
        OnModel(t, Lost(t, 0).GetChild(1).gameObject);
        // After Lost and OnModel, the rotation has stopped and the bubbles are hidden again.
        Assert.False(fish.GetComponent<SeftRotation>().isRot);
        Assert.False(bubbles.activeSelf);
        Close(t);
    }

    [Fact]
    public void A5_CosmosDown()
    {
        var t = Build<CosmosDown>("shotaudio", new[] { "earth", "moon" }, n => P(n, "", P("planet", A("up:9", "path:1"), P("Particle"))));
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
        Call(t, "GetModelMssage", 1);   // another card found: the lost earth goes back, its Particle too
        Assert.Equal(0, particle.layer);
        Close(t);
    }

    [Fact]
    public void A6_TrafficDown()
    {
        // model / car / body / { label, drive (animated) / <name> (tapped, animated) / light }
        var t = Build<TrafficDown>("shotAudio", new[] { "bus", "1diaoche", "16motuoche" }, n =>
            P(n, "", P("car", "", P("body", "", P("label"), P("drive", A("Take 001:1"), P(n, A("go:1"), P("light")))))));
        // Goes model → car → body → drive (child 1) → the child named after the model, which is
        // the object the taps hit; its parent is the drive object that plays Take 001.
        Func<int, Transform> picked = i => Models(t)[i].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0);
        // Read from the private field so the clip and play state of the third model's shot sound
        // can be checked.
        var shotAudio = (AudioSource)Get(t, "m_ShotAudio");
        Found(t, 0);
        Player.Sounds.Clear();
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(0).gameObject });
        Assert.True(picked(0).parent.GetComponent<Animation>().IsPlaying("Take 001"));
        Assert.True(picked(0).GetComponent<Animation>().IsPlaying("go"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        // Take 001 lasts 1 s, so 1.1 s later the drive animation has stopped.
        Player.Run(1.1f);
        Assert.False(picked(0).parent.GetComponent<Animation>().isPlaying);
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(1).gameObject });
        Assert.True(picked(1).GetComponent<Animation>().IsPlaying("go"));
        // The third model is found with GetModelMssage and index 2, not through Found.
        Call(t, "GetModelMssage", 2);
        Player.Sounds.Clear();
        GameObject light = picked(2).GetChild(0).gameObject;
        // The first tap on the third model turns its light off with no shot sound; the second
        // turns it on and plays s2.
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(2).gameObject });
        Assert.False(light.activeSelf);
        Assert.False(shotAudio.isPlaying);
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = picked(2).gameObject });
        Assert.True(light.activeSelf);
        Assert.Equal("s2", shotAudio.clip.name);
        Assert.Equal(new[] { "s2" }, Player.Sounds);
        // For this model the label is model → car → body → child 0.
        OnModel(t, Lost(t, 2).GetChild(0).GetChild(0).GetChild(0).gameObject);
        Close(t);
    }

    // A missing package: each class of A1–A12 logs the failure and builds nothing; the loading page closes and the
    // camera runs again.
    [Fact]
    public void MissingPackage_BuildsNothing()
    {
        // Scene is a non-public static generic method on PlayerTest, so it is fetched by
        // reflection and then closed over each type in turn.
        MethodInfo scene = typeof(PlayerTest).GetMethod("Scene", BindingFlags.NonPublic | BindingFlags.Static);
        foreach (Type type in new[] { typeof(AnimalDown), typeof(AnimalDown2), typeof(PlantDown), typeof(SeaDown), typeof(CosmosDown),
            typeof(TrafficDown), typeof(WeaponDown), typeof(WeiGuanDown), typeof(BuildingDown), typeof(SportDown), typeof(ShengHuoDown), typeof(AnQuanDown) })
        {
            // Every class is built after Player.Reset(Root), so the checks below look at one class
            // at a time.
            Player.Reset(Root);
            // The only field given is a fileName that no package backs, which leads to the logged
            // load failure.
            object t = scene.MakeGenericMethod(type).Invoke(null, new object[] { new[] { ("fileName", (object)"x.assetbundle") } });
            // One second of frames gives the class time to try the load and give up.
            Player.Run(1);
            // The type name is passed as the assertion message, so a failure names the class.
            Assert.True(Logged("Failed to load AssetBundle!"), type.Name);
            Assert.Empty(Models(t));
            Assert.False(((GameObject)Get(t, "Loading")).activeSelf, type.Name);
            Assert.True(Vuforia.CameraDevice.Instance.IsActive(), type.Name);
        }
    }
}

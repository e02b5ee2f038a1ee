/*
 * Tests the A7–A12 scene classes the same way: Build from a package of named models, find a
 * target, tap the models, and check animations, sounds, spawned Boom or Strike clones and
 * positions, then Lost, OnModel and Close. The three scenes built with null as the first argument
 * get two click clips, k0 and k1, and each of their taps must play exactly one of them. Count
 * tallies scene roots by name for the spawn checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A7–A12: the AR category scenes on a package of their own models.
public class ArTests2 : ArTest
{
    /// <summary>
    /// Matches the exact root name, such as "Boom(Clone)", so repeated spawns can be tallied.
    /// </summary>
    static int Count(string name) { return Player.Roots.Count(o => o.name == name); }

    [Fact]
    public void A7_WeaponDown()
    {
        // weapon / { dx (label), launcher (animated) / rocket }
        var t = Build<WeaponDown>("shotAudio", new[] { "tank", "jet" }, n => P(n, "", P("dx"), P("launcher", A("Take 001:1"), P("rocket"))), ("BoomObj", Go("Boom")));
        Found(t, 0);
        // The rocket is child 0 of the launcher, which is the tank's child 1; child 0 of the tank
        // is the dx label used by OnModel below.
        Transform tank = Models(t)[0].transform, rocket = tank.GetChild(1).GetChild(0);
        Animation launcher = rocket.parent.GetComponent<Animation>();
        // Moved off its rest point so the check after the 1 s launcher clip shows the rocket put
        // back at a fixed local position.
        rocket.localPosition = Vector3.one;
        Tap(rocket);
        Assert.True(launcher.IsPlaying("Take 001"));
        Assert.Equal(new[] { "s0" }, Player.Sounds);
        Player.Run(1f);
        Assert.False(launcher.isPlaying);
        Assert.Equal(new Vector3(-0.3072758f, 0, 0.1633253f), rocket.localPosition);
        // With the tank at (3, 2, 4), the Boom clone lands at (3, 0, 4): x and z follow the model
        // and y goes to 0.
        tank.position = new Vector3(3, 2, 4);
        Tap(tank);
        Assert.Equal(new Vector3(3, 0, 4), Player.Roots.Single(o => o.name == "Boom(Clone)").transform.position);
        Assert.Equal(new[] { "s0", "s0" }, Player.Sounds);
        OnModel(t, Lost(t, 0).GetChild(0).gameObject);
        // After Lost and OnModel, the tank's scale is one third on every axis.
        Assert.Equal(Vector3.one / 3, tank.localScale);
        Close(t);
    }

    [Fact]
    public void A8_WeiGuanDown()
    {
        GameObject[] sky = Enumerable.Range(0, 4).Select(k => Go("sky" + k)).ToArray();
        // All sky objects start inactive, so Assert.Single below finds only the one the tap
        // showed.
        foreach (GameObject s in sky) s.SetActive(false);
        // insect / body (animated) / wing / insect (idle, fly)
        var t = Build<WeiGuanDown>("shotaudio", new[] { "11zhiliao", "bee", "ant" }, n => P(n, "", P("body", A("Take 001:2"), P("wing", "", P("inner", A("idle:9", "fly:9"))))),
            ("skyObjs", sky), ("skyClips", Clips("sky", 4)));
        // Only the bee, at index 1, is found; tapping it plays s1 and then the clip of the sky it
        // shows.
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
        // 1.1 s after the tap, the inner animation is back on idle.
        Player.Run(1.1f);
        Assert.True(inner.IsPlaying("idle"));
        Tap(Models(t)[0].transform); // "11zhiliao" does not fly
        Assert.False(Models(t)[0].transform.GetChild(0).GetComponent<Animation>().isPlaying);
        Player.Run(1);   // the bee's "Take 001" has ended: the ant's flight is followed on its own
        Transform ant = Models(t)[2].transform;
        Tap(ant);
        Player.Run(1.1f);
        Assert.True(ant.GetChild(0).GetChild(0).GetChild(0).GetComponent<Animation>().IsPlaying("idle"));
        // Moved off so the check after GetModelMssage shows the wing reset to a local position of
        // zero.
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
        // Here the label is the house's child 1, handed to OnModel after Lost.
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
        // The sport model's label is its child 2.
        OnModel(t, Lost(t, 0, true).GetChild(2).gameObject);
        Close(t);
    }

    [Fact]
    public void A11_ShengHuoDown()
    {
        // thing / { toy (tiao, gun), label }
        var t = Build<ShengHuoDown>(null, new[] { "cup", "lamp" }, n => P(n, "", P("toy", A("tiao:9", "gun:1")), P("label", Off)), ("clickClips", Clips("k", 2)));
        Found(t, 0);
        Transform cup = Models(t)[0].transform, toy = cup.GetChild(0);
        // tiao plays from Found onward; a tap switches the toy to gun.
        Assert.True(toy.GetComponent<Animation>().IsPlaying("tiao"));
        Tap(cup);
        Assert.True(toy.GetComponent<Animation>().IsPlaying("gun"));
        Assert.Contains(Assert.Single(Player.Sounds), new[] { "k0", "k1" });
        // Moved off so OnModel after Lost can be seen both to stop the toy and to put it back at
        // zero.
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
        // water is the pipe's child 1, under the body.
        GameObject water = hydrant.GetChild(0).GetChild(0).GetChild(1).gameObject;
        hydrant.position = new Vector3(3, 2, 4);
        // The first tap plays Take 001 and s0 and spawns a Boom at (3, 0, 4) while the water stays
        // off; the second tap turns the water on.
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
        // After the three taps, three Boom clones and one Strike clone exist in total.
        Assert.Equal(3, Count("Boom(Clone)"));
        Assert.Equal(1, Count("Strike(Clone)"));
        Lost(t, 1);
        Close(t);
    }
}

// The start: a short console host that does the engine's part for the first scene, "Load", and takes typed
// commands for what a user does. It passes no licence check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine;

/// <summary>
/// Builds the Load scene in code, loads it, then loops: each typed command is applied, frames run
/// for half a second of real time (or the wait's seconds), and only what changed on screen since
/// the last pass is printed.
/// </summary>
static class Program
{
    /// <summary>
    /// Each name becomes one button with an AssetBundleLoad, in this order; "sea" gives fileName
    /// "sea.assetbundle" and a URL ending in "/sea.assetbundle".
    /// </summary>
    static readonly string[] Categories = { "animals", "plants", "sea", "space", "traffic", "weapons", "microworld", "buildings", "sport", "dailylife", "safety" };

    static GameObject Go(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        // SetParent with false keeps the new object's local transform values; with no parent the
        // object is a root that Screen walks.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject[] Buttons(GameObject parent, params string[] names)
    {
        // The id component's index is the name's position in the list, so "music" in the Settings
        // list gets 6.
        return names.Select((n, i) => { GameObject b = Go(n, parent, typeof(id)); b.GetComponent<id>().index = i; return b; }).ToArray();
    }

    // What the "Load" scene holds, with the fields its scripts read set as the scene sets them.
    static void BuildLoad()
    {
        GameObject ui = Go("UI Root", null);
        GameObject warning = Go("Warning", ui, typeof(WarningController));
        Go("Label", Go("Bg", warning), typeof(UILabel));
        warning.SetActive(false);

        var categories = new List<GameObject>();
        foreach (string c in Categories)
        {
            GameObject b = Go(c, ui, typeof(UISprite));
            // As in Unity, a component added to an inactive object does not wake until the object
            // is activated, so the fields below are already set when AssetBundleLoad starts.
            b.SetActive(false);
            AssetBundleLoad load = b.AddComponent<AssetBundleLoad>();
            load.sceneName = c;
            load.fileName = c + ".assetbundle";
            load.urlAndroid = load.urlIOS = "http://assets.example:8080/u3dtest/ABs/" + c + ".assetbundle";
            load.progressLabels = Go(c + " progress", b, typeof(UILabel)).GetComponent<UILabel>();
            load.tpalpha = Go(c + " full", b, typeof(TweenAlpha)).GetComponent<TweenAlpha>();
            // An enabled UITweener plays every frame, so the fade stays off until a script plays
            // it.
            load.tpalpha.enabled = false;
            b.SetActive(true);
            categories.Add(b);
        }
        GameObject main = Go("Main", ui);
        main.SetActive(false);
        Main m = main.AddComponent<Main>();
        m.WarningObj = warning;
        m.buttons = categories.ToArray();
        main.SetActive(true);

        GameObject verify = Go("Verify", ui);
        verify.SetActive(false);
        Post post = verify.AddComponent<Post>();
        post.zbWindow = Go("VerifyWindow", ui);
        post.zbWindow.SetActive(false);
        post.label_user = Go("user", post.zbWindow, typeof(UILabel)).GetComponent<UILabel>();
        post.label_pass = Go("password", post.zbWindow, typeof(UILabel)).GetComponent<UILabel>();
        // Indices follow the order: send 0, closeVerify 1, openVerify 2.
        post.buttons = Buttons(ui, "send", "closeVerify", "openVerify");
        post.WarningObj = warning;
        post.appnameStr = "AR";
        post.label_info = Go("info", ui, typeof(UILabel)).GetComponent<UILabel>();
        post.tp_info = Go("infoPanel", ui, typeof(TweenPosition)).GetComponent<TweenPosition>();
        // Kept off for the same reason as the fade: an enabled tween would move the panel at once.
        post.tp_info.enabled = false;
        verify.SetActive(true);

        GameObject settings = Go("Settings", ui);
        settings.SetActive(false);
        MainSetButton set = settings.AddComponent<MainSetButton>();
        set.buttons = Buttons(ui, "exit", "copyright", "share", "closeShare", "closeCopyright", "video", "music");
        // Only the music button gets a sprite, so Screen reports its sprite name as it changes.
        set.buttons[6].AddComponent<UISprite>().spriteName = "but_sound";
        set.windows = new[] { Go("CopyrightWindow", ui), Go("ShareWindow", ui) };
        foreach (GameObject w in set.windows) w.SetActive(false);
        set.m_Audio = settings.AddComponent<AudioSource>();
        // 44100 * 120 samples at 44100 Hz make a 120-second stereo clip.
        set.m_Audio.clip = AudioClip.Create("music", 44100 * 120, 2, 44100, false);
        set.m_Audio.Play();   // the menu music, playing on awake
        settings.SetActive(true);

        GameObject help = Go("Help", ui);
        help.SetActive(false);
        help.AddComponent<PlayHelp>().buttons = Buttons(ui, "next", "previous");
        help.SetActive(true);

        Go("Quit", null, typeof(APPQuite));
    }

    // What a user sees: every label's text, every sprite, and which objects are shown.
    static Dictionary<string, string> Screen()
    {
        var seen = new Dictionary<string, string>();
        // Inactive objects are included; two objects with the same name share keys, and the later
        // one overwrites the earlier.
        foreach (GameObject root in Player.Roots)
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                seen[t.name + " shown"] = t.gameObject.activeInHierarchy.ToString();
                if (t.GetComponent<UILabel>() is UILabel l) seen[t.name + " text"] = l.text;
                if (t.GetComponent<UISprite>() is UISprite s) seen[t.name + " sprite"] = s.spriteName;
                // The x position is rounded to a whole number, so 12.6 shows as "13".
                if (t.GetComponent<PlayHelp>() != null) seen[t.name + " x"] = t.localPosition.x.ToString("0");
            }
        return seen;
    }

    static void Main()
    {
        // With echo off, log lines are only stored; the loop prints them itself with a "log: "
        // prefix.
        Player.Echo = false;
        Player.Reset(Path.Combine(Path.GetTempPath(), "ar-example"));
        Player.AddScene("Load", BuildLoad);
        // Build index 0 is "Load", the first and only scene added.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        // A background thread, so it never holds the process open; at end of input CompleteAdding
        // makes TryTake fail, which turns into "quit".
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        Console.WriteLine("Commands: click <button>, type <label> <text>, escape, wait <seconds>, quit");
        Dictionary<string, string> before = new Dictionary<string, string>();
        int logged = 0;
        // "start" matches no command: the first pass just runs frames and, with before empty,
        // prints the whole starting screen.
        string command = "start";
        while (!Player.QuitRequested && command != "quit")
        {
            // At most three parts, so "type user two words" keeps "two words" as one text.
            string[] words = command.Split(' ', 3);
            // A "wait" without a number waits 0.5 s; a word that is not a number makes float.Parse
            // throw and ends the program.
            float wait = words[0] == "wait" && words.Length > 1 ? float.Parse(words[1]) : 0.5f;
            // Without true, only active objects are searched, and a button is found only once a
            // script has attached a UIEventListener to it; an unknown name does nothing.
            if (words[0] == "click") Player.Roots.SelectMany(r => r.GetComponentsInChildren<UIEventListener>()).FirstOrDefault(b => b.name == words[1])?.OnClick();
            // Inactive labels are searched too; an unknown label name makes First throw, and
            // missing text sets an empty string.
            if (words[0] == "type") Player.Roots.SelectMany(r => r.GetComponentsInChildren<UILabel>(true)).First(l => l.name == words[1]).text = words.Length > 2 ? words[2] : "";
            // Escape stays held for every frame of this pass and is released afterwards.
            Player.SetKey(KeyCode.Escape, words[0] == "escape");
            // Each 20 ms of real time runs one 0.02 s frame, so the default 0.5 s gives about 25
            // frames.
            for (DateTime end = DateTime.UtcNow.AddSeconds(wait); DateTime.UtcNow < end; Thread.Sleep(20)) Player.Frame(0.02f);
            Player.SetKey(KeyCode.Escape, false);
            foreach (string line in Player.Log.Skip(logged)) Console.WriteLine("log: " + line);
            logged = Player.Log.Count;
            Dictionary<string, string> now = Screen();
            // Only new or changed entries are printed; entries that disappeared are not reported.
            foreach (var kv in now.Where(kv => !before.TryGetValue(kv.Key, out string v) || v != kv.Value)) Console.WriteLine("  " + kv.Key + ": " + kv.Value);
            foreach (string url in Player.OpenedUrls.Concat(Player.Movies)) Console.WriteLine("device plays or opens: " + url);
            // Cleared after printing so each URL or movie is shown once.
            Player.OpenedUrls.Clear();
            Player.Movies.Clear();
            before = now;
            if (Player.QuitRequested) break;
            Console.Write("> ");
            // A timeout of -1 blocks until a line arrives or input ends.
            command = lines.TryTake(out string next, -1) ? next.Trim() : "quit";
        }
        Console.WriteLine(Player.QuitRequested ? "The app quit (back key)." : "Bye.");
    }
}

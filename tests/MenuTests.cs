// Menu jobs M1–M10: the "Load" scene's parts built as example/Program.cs builds them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests for the menu scripts. Each test builds only the objects a script reads, drives frames,
/// presses, reachability and platform through Player, then checks labels, active flags, the current
/// scene, the log and saved files.
/// </summary>
public class MenuTests : PlayerTest
{
    const string Refused = "用户名或密码错误!", Verify = "请点击右上角进行正版验证!", Abs = "http://assets.example:8080/u3dtest/ABs/";

    /// <summary>
    /// Menu buttons are pressed through their UIEventListener, not through Click, so the handler
    /// runs inside this call and no frame passes before the next assert.
    /// </summary>
    static void Press(GameObject button) { UIEventListener.Get(button).OnClick(); }

    static GameObject Find(string name)
    {
        // Passing true makes the search include inactive objects, so a hidden Warning or window is
        // still found. First throws when no object has the name, which fails the test instead of
        // returning null.
        return Player.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;
    }

    /// <summary>
    /// Follows the layout Warning() builds: the first child is Bg, and Bg holds Label. A warning
    /// built any other way would throw here.
    /// </summary>
    static string Text(GameObject warning) { return warning.transform.GetChild(0).Find("Label").GetComponent<UILabel>().text; }

    static GameObject Warning()
    {
        GameObject warning = Go("Warning", null, typeof(WarningController));
        Go("Label", Go("Bg", warning), typeof(UILabel));
        // Starts hidden, as a scene holds it. The scripts show it by activating it, and M6 expects
        // it to hide itself again between 1.4 and 1.6 s later.
        warning.SetActive(false);
        return warning;
    }

    static GameObject[] Buttons(params string[] names)
    {
        // Each id.index is the button's position in names, so Buttons("send", "closeVerify",
        // "openVerify") gives 0, 1, 2. The tests later press by that index.
        return names.Select((n, i) => { GameObject b = Go(n, null, typeof(id)); b.GetComponent<id>().index = i; return b; }).ToArray();
    }

    // A category button; its package URL is on the content server.
    static AssetBundleLoad Category(string c, string url = null)
    {
        GameObject b = Go(c, null, typeof(UISprite));
        b.SetActive(false);
        AssetBundleLoad load = b.AddComponent<AssetBundleLoad>();
        load.sceneName = c;
        load.fileName = c + ".assetbundle";
        // Both platform URLs point at the same package unless url is given. M3 then breaks
        // urlAndroid alone, to show that an iPhone uses urlIOS.
        load.urlAndroid = load.urlIOS = url ?? Abs + c + ".assetbundle";
        load.progressLabels = Add<UILabel>(c + " progress", b);
        load.tpalpha = Add<TweenAlpha>(c + " full", b);
        // The tween starts disabled, so an enabled tween later shows that the load was turned
        // away.
        load.tpalpha.enabled = false;
        b.SetActive(true);
        return load;
    }

    // A file the content server serves, under Content.
    static string Put(string file, byte[] bytes)
    {
        string path = Path.Combine(Content, file);
        // Creates nested folders such as u3dtest/ABs. The returned path lets a test compare the
        // served bytes with the saved copy.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// A package at the path Abs points to, holding one info.json entry.
    /// </summary>
    static string Serve(string name) { return Put("u3dtest/ABs/" + name + ".assetbundle", Bundle(("info.json", "[\"" + name + "\"]"))); }

    static Post MakePost(GameObject warning)
    {
        GameObject verify = Go("Verify");
        verify.SetActive(false);
        Post post = verify.AddComponent<Post>();
        post.zbWindow = Go("VerifyWindow");
        post.zbWindow.SetActive(false);
        post.label_user = Add<UILabel>("user", post.zbWindow);
        post.label_pass = Add<UILabel>("password", post.zbWindow);
        // The order fixes the indices: 0 sends, 1 closes the window, 2 opens it.
        post.buttons = Buttons("send", "closeVerify", "openVerify");
        post.WarningObj = warning;
        post.label_info = Add<UILabel>("info");
        post.tp_info = Add<TweenPosition>("infoPanel");
        // Disabled so the licensed case can show that Post plays it forward to tp_info.to.
        post.tp_info.enabled = false;
        verify.SetActive(true);
        return post;
    }

    static string SavedUser(string user)
    {
        string path = Application.persistentDataPath + "/user.json";
        // user.json in persistent data holds the saved login. The path is returned so M2 can check
        // the file after a refused typed login.
        File.WriteAllText(path, "{\"user\":\"" + user + "\",\"pass\":\"pw\"}");
        return path;
    }

    [Fact]
    public void M1_Main()
    {
        // The package is already saved, so pressing the category should load its scene, not
        // download.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "animals.assetbundle"), Bundle(("info.json", "[]")));
        Player.AddScene("Load", () =>
        {
            GameObject warning = Warning(), main = Go("Main");
            main.SetActive(false);
            Main m = main.AddComponent<Main>();
            m.WarningObj = warning;
            m.buttons = new[] { Category("animals").gameObject };
            main.SetActive(true);
        });
        Player.AddScene("animals", () => Go("animals scene"));
        SceneManager.LoadScene(0);
        Player.Frame();
        SceneManager.LoadScene("Load");
        Player.Run(0.04f);
        // After 0.04 s the menu has asked for the background movie exactly once.
        Assert.Equal(new[] { "bg2.mp4" }, Player.Movies);

        // The licence is unpassed (the PlayerTest constructor sets isActive to false), so the
        // press must show Verify and leave the scene unchanged.
        Press(Find("animals"));
        Player.Frame();
        Assert.True(Find("Warning").activeSelf);
        Assert.Equal(Verify, Text(Find("Warning")));
        Assert.Equal("Load", Player.Scene);

        StaticVaule.isActive = true;
        Press(Find("animals"));
        // Once licensed, the label changes at once, during the press, and the scene switches on
        // the next frame.
        Assert.Equal("加载中", Find("animals progress").GetComponent<UILabel>().text);
        Player.Frame();
        Assert.Equal("animals", Player.Scene);
    }

    [Fact]
    public void M2_Post()
    {
        string saved = SavedUser("reader1");
        GameObject warning = Warning();
        Post post = MakePost(warning);
        Assert.True(Player.RunUntil(() => warning.activeSelf && Text(warning) == Refused));
        Assert.True(Logged("reader1"));

        // Two seconds let the popup hide itself, so the next RunUntil sees it shown again rather
        // than still showing.
        Player.Run(2);
        Assert.False(warning.activeSelf);
        Press(post.buttons[2]);
        Assert.True(post.zbWindow.activeSelf);
        post.label_user.text = "typed";
        post.label_pass.text = "pw";
        Press(post.buttons[0]);
        Assert.True(Player.RunUntil(() => warning.activeSelf && Text(warning) == Refused));
        Press(post.buttons[1]);
        Assert.False(post.zbWindow.activeSelf);
        // A refused typed login must not overwrite the saved user.
        Assert.Contains("reader1", File.ReadAllText(saved));

        // Already licensed: the user's info shows and its panel plays forward.
        StaticVaule.isActive = true;
        StaticVaule.userinfo = "授权用户: 测试学校";
        Post licensed = MakePost(Warning());
        // The target is set before running. After 1.1 s the tween must have reached it, so
        // localPosition equals to.
        licensed.tp_info.to = new Vector3(0, -90, 0);
        Player.Run(1.1f);
        Assert.Equal(StaticVaule.userinfo, licensed.label_info.text);
        Assert.Equal(licensed.tp_info.to, licensed.tp_info.transform.localPosition);
    }

    [Fact]
    public void M2_NoUserJson_NoNetworkThenBack()
    {
        GameObject warning = Warning();
        MakePost(warning);
        // Without user.json, Post asks for verification within one frame.
        Player.Frame();
        Assert.Equal(Verify, Text(warning));

        SavedUser("reader2");
        // Offline with a saved user, Post must warn about the network and never try the login, so
        // reader2 never reaches the log.
        Player.Reachability = NetworkReachability.NotReachable;
        MakePost(warning);
        Player.Frame();
        Assert.Equal("请将设备链接到网络!", Text(warning));
        Player.Run(3.2f); // shown again each second, so the 1.5 s popup never hides
        Assert.True(warning.activeSelf);
        Assert.Equal("请将设备链接到网络!", Text(warning));
        Assert.False(Logged("reader2"));

        Player.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        // Within 2 s of reachability returning, the back-online text shows, and then the login is
        // tried.
        Assert.True(Player.RunUntil(() => Text(warning) == "设备已经链接到网络!", 2));
        Assert.True(Player.RunUntil(() => Text(warning) == Refused));
        Assert.True(Logged("reader2"));
    }

    [Fact]
    public void M3_AssetBundleLoad()
    {
        string served = Serve("menu_m3");
        // On iPhone with a broken urlAndroid, the download only succeeds through urlIOS.
        Player.Platform = RuntimePlatform.IPhonePlayer;
        AssetBundleLoad load = Category("menu_m3");
        load.urlAndroid = Abs + "missing_android.assetbundle";
        Player.AddScene("menu_m3", () => Go("package scene"));
        Player.Frame();
        UILabel label = load.progressLabels;
        // Before any download, the label shows the not-downloaded text and the sprite is book2.
        Assert.Equal("未下载", label.text);
        Assert.Equal("book2", load.GetComponent<UISprite>().spriteName);

        load.LoadingScene();
        var seen = new List<string>();
        // Every frame's label text is kept, so at least one frame must have shown a percentage
        // before the downloaded text.
        Assert.True(Player.RunUntil(() => { seen.Add(label.text); return label.text == "已下载"; }));
        Assert.Contains(seen, t => t.EndsWith("%"));
        Assert.Equal("book1", load.GetComponent<UISprite>().spriteName);
        Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "menu_m3.assetbundle")));
        // Every download has finished, so downcount must be back to 0.
        Assert.Equal(0, StaticVaule.downcount);

        // The file is now saved, so this call loads the scene on the next frame.
        load.LoadingScene();
        Assert.Equal("加载中", label.text);
        Player.Frame();
        Assert.Equal("menu_m3", Player.Scene);
    }

    [Fact]
    public void M3_FourthDownload_And_404()
    {
        // Three downloads are started and left running before the fourth call.
        var loads = new[] { "menu_a", "menu_b", "menu_c" }.Select(n => { Serve(n); return Category(n); }).ToList();
        AssetBundleLoad lost = Category("menu_lost", Abs + "menu_nowhere.assetbundle");
        Player.Frame();
        loads.ForEach(l => l.LoadingScene());
        lost.LoadingScene();
        // The fourth call, made while three downloads run, must be turned away with its tween
        // enabled, while the running ones show no tween.
        Assert.True(lost.tpalpha.enabled);
        Assert.False(loads[0].tpalpha.enabled);
        Assert.True(Player.RunUntil(() => loads.All(l => l.progressLabels.text == "已下载")));
        Assert.Equal(0, StaticVaule.downcount);

        lost.LoadingScene();
        // Once the three finish, the same button can try again. A 404 must save no file, free its
        // downcount slot and restore the not-downloaded label.
        Assert.True(Player.RunUntil(() => Logged("404")));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "menu_lost.assetbundle")));
        Assert.Equal(0, StaticVaule.downcount);   // the slot is given back, and the button works again
        Assert.Equal("未下载", lost.progressLabels.text);
        // After the file is put in place, the button that failed must now download it.
        Serve("menu_nowhere");
        lost.LoadingScene();
        Assert.True(Player.RunUntil(() => lost.progressLabels.text == "已下载"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "menu_lost.assetbundle")));
    }

    [Fact]
    public void M4_MainSetButton()
    {
        MainSetButton set = Add<MainSetButton>("Settings"); // fields are read at Start
        set.buttons = Buttons("exit", "copyright", "share", "closeShare", "closeCopyright", "video", "music");
        // The sprite name shows the music state: but_sound while playing and but_sound1 while
        // muted.
        UISprite sound = set.buttons[6].AddComponent<UISprite>();
        sound.spriteName = "but_sound";
        set.windows = new[] { Go("CopyrightWindow"), Go("ShareWindow") };
        foreach (GameObject w in set.windows) w.SetActive(false);
        set.m_Audio = set.gameObject.AddComponent<AudioSource>();
        // A 120 s clip keeps playing for the whole test, so isPlaying reflects only the button.
        set.m_Audio.clip = Clip("music", 120);
        set.m_Audio.Play(); // the menu music, playing on awake
        Player.Frame();

        Press(set.buttons[1]);
        Assert.True(set.windows[0].activeSelf);
        Press(set.buttons[2]);
        Assert.True(set.windows[1].activeSelf);
        Press(set.buttons[3]);
        Assert.False(set.windows[1].activeSelf);
        Press(set.buttons[4]);
        Assert.False(set.windows[0].activeSelf);
        Press(set.buttons[5]);
        // The video button opens exactly one URL.
        Assert.Single(Player.OpenedUrls);

        Press(set.buttons[6]);
        Assert.False(set.m_Audio.isPlaying);
        Assert.Equal("but_sound1", sound.spriteName);
        Press(set.buttons[6]);
        Assert.True(set.m_Audio.isPlaying);
        Assert.Equal("but_sound", sound.spriteName);
        // Sounds records the first Play and the resume, but not the stop.
        Assert.Equal(new[] { "music", "music" }, Player.Sounds);
    }

    static PlayHelp Help()
    {
        PlayHelp h = Add<PlayHelp>("Help"); // buttons are read at Start
        h.buttons = Buttons("next", "previous");
        // One frame runs Start, which reads buttons.
        Player.Frame();
        return h;
    }

    static float Page(PlayHelp help, params int[] clicks)
    {
        foreach (int c in clicks) Press(help.buttons[c]);
        // Three seconds let each slide finish before x is read.
        Player.Run(3);
        return help.transform.localPosition.x;
    }

    [Fact]
    public void M5_PlayHelp()
    {
        PlayHelp help = Help();
        // Pages are 800 apart: two presses of next give -1600, and one previous gives -800.
        Assert.Equal(-1600, Page(help, 0, 0));
        Assert.Equal(-800, Page(help, 1));
    }

    [Fact]
    public void M5_PagingPastFirstAndLast()
    {
        PlayHelp help = Help();
        // Previous on the first page stays at 0. Five nexts from -800 stop at -2400, so there are
        // four pages, and one previous from the last gives -1600.
        Assert.Equal(0, Page(help, 1, 1));
        Assert.Equal(-800, Page(help, 0));
        Assert.Equal(-2400, Page(help, 0, 0, 0, 0, 0));
        Assert.Equal(-1600, Page(help, 1));
    }

    [Fact]
    public void M6_WarningController()
    {
        GameObject warning = Warning();
        warning.SetActive(true);
        Player.Run(1.4f);
        Assert.True(warning.activeSelf);
        Player.Run(0.2f);
        Assert.False(warning.activeSelf);

        warning.SetActive(true);
        // CloseSelf hides the warning at once, without waiting for the timer.
        warning.GetComponent<WarningController>().CloseSelf();
        Assert.False(warning.activeSelf);
    }

    [Fact]
    public void M7_LoadScene_LoadExamples()
    {
        Player.AddScene("Load", () => Go("menu"));
        Player.AddScene("Boot", () => Go("boot", null, typeof(LoadScene)));
        Player.AddScene("Examples", () => Go("examples"));
        SceneManager.LoadScene("Boot");
        Player.Frame();
        // The Boot scene holds for one frame, then LoadScene switches to Load on the next.
        Assert.Equal("Boot", Player.Scene);
        Player.Frame();
        Assert.Equal("Load", Player.Scene);

        Add<LoadExamples>("examples loader").LoadExample("Examples");
        Player.Frame();
        Assert.Equal("Examples", Player.Scene);
    }

    [Fact]
    public void M8_APPQuite()
    {
        Add<APPQuite>("Quit");
        Player.Frame();
        // Nothing quits until Escape is down during a frame.
        Assert.False(Player.QuitRequested);
        Player.SetKey(KeyCode.Escape, true);
        Player.Frame();
        Assert.True(Player.QuitRequested);
    }

    // The loader, what its callbacks got, and the folder URL.
    static (DownLoadCenter, List<object>, string) Center()
    {
        Put("menu9/notes.txt", System.Text.Encoding.UTF8.GetBytes("你好"));
        DownLoadCenter center = Add<DownLoadCenter>("DownLoadCenter");
        var got = new List<object>();
        // Both callbacks append to one list, so each load's result is found by position.
        center.CallBack = o => got.Add(o);
        center.CallBack_Text = t => got.Add(t);
        return (center, got, "http://assets.example:8080/menu9/");
    }

    [Fact]
    public void M9_DownLoadCenter()
    {
        var (center, got, url) = Center();
        string data = Application.persistentDataPath;
        Put("menu9/pic.png", new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 4, 0, 0, 0, 2 });
        Put("menu9/hit.wav", Wav(0.5f));
        Put("menu9/box.assetbundle", Bundle(("info.json", "[]")));

        object Load(string name, string type, string id = null)
        {
            // The count is taken before the call, so the first item added after it is this load's
            // result.
            int n = got.Count;
            center.LoadAsset(url, name, type, id);
            Assert.True(Player.RunUntil(() => got.Count > n));
            return got[n];
        }
        Assert.Equal("你好", Load("notes.txt", "text"));
        // The text is saved under its own name; TrimEnd allows trailing whitespace in the saved
        // copy.
        Assert.Equal("你好", File.ReadAllText(Path.Combine(data, "notes.txt")).TrimEnd());
        Assert.Equal(4, ((Texture2D)Load("pic.png", "texture", "tex1")).width);
        // When an id is given, it names the saved file instead of the file name.
        Assert.True(File.Exists(Path.Combine(data, "tex1")));
        Assert.Equal(0.5f, ((AudioClip)Load("hit.wav", "audio")).length, 3);
        // The entry is found by its name without the extension.
        Assert.NotNull(((AssetBundle)Load("box.assetbundle", "assetbundle")).LoadAsset("info"));
        Assert.True(File.Exists(Path.Combine(data, "box.assetbundle")));
        Player.Frame();
        // LoadProgress reads 1 once the loads are done.
        Assert.Equal(1f, center.LoadProgress);

        center.LoadAsset(url, "box.assetbundle", "assetbundle");
        // No frames run, so the saved bundle must be handed on during the call itself, as the same
        // object as before.
        Assert.Same(got[3], got[4]);

        // Two loads in flight at once: each hands on its own download.
        center.LoadAsset(url, "notes.txt", "text");
        center.LoadAsset(url, "hit.wav", "audio");
        // Seven results means both loads answered, each with its own kind of result.
        Assert.True(Player.RunUntil(() => got.Count == 7));
        Assert.Contains("你好", got.Skip(5));
        Assert.Single(got.Skip(5).OfType<AudioClip>());
    }

    [Fact]
    public void M9_UnknownType_And_FailedDownload()
    {
        var (center, got, url) = Center();
        center.LoadAsset(url, "notes.txt", "xml");
        // An unknown type is only logged.
        Assert.True(Player.RunUntil(() => Logged("资源加载类型错误:xml")));

        // A failed download hands on nothing, saves nothing and deletes no saved file.
        string[] saved = Directory.GetFiles(Application.persistentDataPath);
        int n = got.Count;
        center.LoadAsset(url, "missing.txt", "text");
        Assert.True(Player.RunUntil(() => Logged("资源加载出错:404")));
        Player.Frame();
        Assert.Equal(n, got.Count);
        // After a 404 nothing reaches the callbacks, and the persistent folder lists exactly the
        // same files.
        Assert.Equal(saved, Directory.GetFiles(Application.persistentDataPath));
    }

    [Fact]
    public void M10_LoadAB()
    {
        Put("u3dtest/ABs/animal.assetbundle", Bundle(("wolf.prefab", "{\"name\": \"wolf\"}")));
        Player.AddScene("LoadAB", () => Go("loader", null, typeof(LoadAB)));
        SceneManager.LoadScene("LoadAB");
        Player.Frame();
        // ClickAnimal must download the package and instantiate the wolf prefab as a new root,
        // without changing scene.
        Find("loader").GetComponent<LoadAB>().ClickAnimal();
        Assert.True(Player.RunUntil(() => Player.Roots.Any(r => r.name == "wolf(Clone)")));
        Assert.Equal("LoadAB", Player.Scene);
        Find("loader").GetComponent<LoadAB>().ClickAnimal();   // again, from the cache
        Assert.True(Player.RunUntil(() => Player.Roots.Count(r => r.name == "wolf(Clone)") == 2));
        // The second load comes from the cache folder, which must hold exactly one .version file,
        // and that file must contain 3.
        string version = Directory.GetFiles(Path.Combine(Application.temporaryCachePath, "WWW"), "*.version").Single();
        Assert.Equal("3", File.ReadAllText(version));
    }
}

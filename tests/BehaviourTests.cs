/*
 * Drives each small model and UI behaviour directly: components are added to fresh objects,
 * gestures are raised as events and touches set per frame, and Player runs frames while the
 * angles, scales, clips and camera settings are read back. Helpers build the inputs: Model loads
 * an animated model and its clips from a generated bundle, Fish sets up a sea model for
 * SeftRotation, Finger and Drag script touches, and ArCamera prepares MesgStr before it is
 * enabled. Until and Spin measure time and turning across frames. Ranges in the asserts allow for
 * random waits and whole-frame steps.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;
using Object = UnityEngine.Object;

// B1–B13: the model and UI behaviours, driven as the engine and the phone would.
public class BehaviourTests : PlayerTest
{
    // A model as the engine makes it from a bundle: an Animation with these clips (the first its default); the clips
    // themselves come from one small prefab each, as a scene lists them on a script.
    GameObject Model(out AnimationClip[] clips, params (string name, float length)[] anims)
    {
        // Written with the invariant culture, so a length such as 0.5 keeps its decimal point
        // under any locale.
        Func<(string name, float length), string> clip = a => FormattableString.Invariant($"\"{a.name}\":{a.length}");
        // One clip_<name> prefab per animation holds only that clip, so each AnimationClip can be
        // loaded on its own.
        var entries = anims.Select(a => ("clip_" + a.name + ".prefab", (object)("{\"animation\":{" + clip(a) + "}}"))).ToList();
        entries.Add(("model.prefab", "{\"animation\":{" + string.Join(",", anims.Select(clip)) + "}}"));
        string path = Path.Combine(Root, "model.bundle");
        File.WriteAllBytes(path, Bundle(entries.ToArray()));
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
        // The load is asynchronous, so frames run until the request is done before any asset is
        // read.
        Player.RunUntil(() => request.isDone);
        // Each clip is taken from its own prefab's Animation, not from the model's.
        clips = anims.Select(a => ((GameObject)request.assetBundle.LoadAsset("clip_" + a.name)).GetComponent<Animation>().clip).ToArray();
        return Object.Instantiate((GameObject)request.assetBundle.LoadAsset("model"));
    }

    // Runs frames until the test holds and returns the engine time it took.
    static float Until(Func<bool> done)
    {
        // Engine time is read before and after, so the result is the seconds spent, counted in
        // whole frames.
        float t0 = Time.time;
        Assert.True(Player.RunUntil(done));
        return Time.time - t0;
    }

    /// <summary>
    /// The phase defaults to Moved; dx and dy set deltaPosition, the movement in that frame.
    /// </summary>
    static Touch Finger(int id, float x, float y, TouchPhase phase = TouchPhase.Moved, float dx = 0, float dy = 0)
    {
        return new Touch { fingerId = id, position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy), phase = phase };
    }

    [Fact]
    public void B1_RandIdleAnimaton()
    {
        // Three clips are made, but only idle and walk go into the cycle; run is kept out so it
        // can be played by name later.
        Animation anim = Model(out AnimationClip[] clips, ("idle", 1f), ("walk", 2f), ("run", 9f)).GetComponent<Animation>();
        var idle = Scene<RandIdleAnimaton>(("animation", anim), ("clips", clips.Take(2).ToArray()));
        Player.Frame();
        Assert.True(anim.IsPlaying("idle"));
        Assert.InRange(Until(() => anim.IsPlaying("walk")), 3f, 6.05f);   // idle 1 s + 2–5 s
        Assert.InRange(Until(() => anim.IsPlaying("idle")), 4f, 7.05f);   // walk 2 s + 2–5 s, then round to the first

        idle.StopAnimation();
        for (int f = 0; f < 400; f++, Player.Frame()) Assert.False(anim.IsPlaying("walk"));   // 8 s: the stopped cycle starts no other clip
        idle.Play("run");
        // run lasts 9 s, so 8 s later it is still playing and the stopped cycle has not replaced
        // it.
        Player.Run(8);
        Assert.True(anim.IsPlaying("run"));
        // PlayStartAnimation puts idle on at once, and the cycle moves on to walk 3–6.05 s later.
        idle.PlayStartAnimation();
        Assert.True(anim.IsPlaying("idle"));
        Assert.InRange(Until(() => anim.IsPlaying("walk")), 3f, 6.05f);
    }

    // A sea model as SeaDown sets it up: under a parent playing its sound, with a BubblesUp child, its angle its own.
    SeftRotation Fish(string direction, float angle = 180)
    {
        // The parent's 30 s sound is long enough to keep playing through a whole turn unless the
        // rotation stops it.
        AudioSource sound = Add<AudioSource>("model");
        sound.clip = Clip("sea", 30);
        sound.Play();
        SeftRotation fish = Add<SeftRotation>("fish", sound.gameObject);
        Go("BubblesUp", fish.gameObject);
        fish.transform.localEulerAngles = new Vector3(0, angle, 0);
        // The angle field is set to the same yaw as the transform, and a finished turn is checked
        // against it.
        fish.angle = angle;
        fish.direction = direction;
        return fish;
    }

    static void AssertRotationOver(SeftRotation fish)
    {
        // After a turn the fish is not rotating, is back at its stored angle, its parent's sound
        // has stopped and BubblesUp is hidden.
        Assert.False(fish.isRot);
        Assert.Equal(fish.angle, fish.transform.localEulerAngles.y, 2);
        Assert.False(fish.transform.parent.GetComponent<AudioSource>().isPlaying);
        Assert.False(fish.transform.Find("BubblesUp").gameObject.activeSelf);
    }

    [Fact]
    public void B2_SeftRotation()
    {
        SeftRotation fish = Fish("right");
        Player.Run(1);
        Assert.Equal(180f, fish.transform.localEulerAngles.y, 2);   // waits for the tap
        fish.OnRotStart();
        Player.Run(1);
        Assert.InRange(fish.transform.localEulerAngles.y, 228f, 232f);   // 50°/s to the right
        Assert.True(fish.transform.parent.GetComponent<AudioSource>().isPlaying);
        // A full turn at 50°/s takes 7.2 s; one second has passed, so about 6.2 s remain, inside
        // 6–6.5.
        Assert.InRange(Until(() => !fish.isRot), 6f, 6.5f);   // the rest of the full turn
        AssertRotationOver(fish);

        // At 14 fps a frame turns 3.5°, more than a degree: the turn still stops after one round.
        fish.OnRotStart();
        int frames = 0;
        // Frames of 0.07 s, capped at 120, so a turn that never stops fails the range instead of
        // hanging.
        for (; frames < 120 && fish.isRot; frames++) Player.Frame(0.07f);
        // 360 / 3.5 ≈ 103 frames.
        Assert.InRange(frames, 100, 104);
        AssertRotationOver(fish);
    }

    [Fact]
    public void B2_SeftRotation_TurnsLeftAndStopsEarly()
    {
        SeftRotation fish = Fish("left", 359);   // the stop point wraps round 0/360
        fish.OnRotStart();
        Player.Run(1);
        // Turning left from 359 at 50°/s gives about 309 after 1 s.
        Assert.InRange(fish.transform.localEulerAngles.y, 307f, 311f);
        Assert.InRange(Until(() => !fish.isRot), 6f, 6.5f);
        AssertRotationOver(fish);

        fish = Fish("left");
        fish.OnRotStart();
        Player.Run(2);
        // OnRotOver 2 s in, well short of a full round, ends the turn at once.
        fish.OnRotOver();
        AssertRotationOver(fish);
        Player.Run(1);
        // A further second shows that nothing turns the fish again.
        Assert.Equal(180f, fish.transform.localEulerAngles.y, 2);
    }

    [Fact]
    public void B3_SwipeCosmos()
    {
        SwipeCosmos planet = Add<SwipeCosmos>("planet");
        Player.Frame();   // deltaTime 0.02: a pinch of 100 changes the scale by 0.02 × 100 × 0.05 = 0.1
        Player.Raise("On_PinchOut", new Gesture { pickedObject = planet.gameObject, deltaPinch = 100 });
        Assert.Equal(1.1f, planet.transform.localScale.x, 4);
        Assert.Equal(1.1f, planet.transform.localScale.z, 4);
        // A pinch in of 300 takes off 0.3, from 1.1 down to 0.8.
        Player.Raise("On_PinchIn", new Gesture { pickedObject = planet.gameObject, deltaPinch = 300 });
        Assert.Equal(0.8f, planet.transform.localScale.y, 4);

        planet.gameObject.SetActive(false);   // no longer listening
        Player.Raise("On_PinchOut", new Gesture { pickedObject = planet.gameObject, deltaPinch = 100 });
        Assert.Equal(0.8f, planet.transform.localScale.x, 4);
    }

    [Fact]
    public void B3_SwipeCosmos_PinchInFloor()
    {
        SwipeCosmos planet = Add<SwipeCosmos>("planet");
        Player.Frame();
        // Twenty pinches of 0.1 would take 1.0 below zero, so the floor stops the shrinking first.
        for (int i = 0; i < 20; i++) Player.Raise("On_PinchIn", new Gesture { pickedObject = planet.gameObject, deltaPinch = 100 });
        // Shrinks in 0.1 steps while at 0.5 or more: the last step may take it just under, then no further.
        Assert.InRange(planet.transform.localScale.x, 0.39f, 0.5f);
        float floor = planet.transform.localScale.x;
        Player.Raise("On_PinchIn", new Gesture { pickedObject = planet.gameObject, deltaPinch = 100 });
        // At the floor, one more pinch in changes nothing, while a pinch out still adds 0.1.
        Assert.Equal(floor, planet.transform.localScale.x);
        Player.Raise("On_PinchOut", new Gesture { pickedObject = planet.gameObject, deltaPinch = 100 });
        Assert.Equal(floor + 0.1f, planet.transform.localScale.x, 4);
    }

    // One finger dragged 5 px right, then two fingers: the second lands (baseline), then they spread 40 px.
    static void Drag(Transform model)
    {
        // One finger moved 5 px to the right turns the model -5° about world up, which reads as
        // 355.
        Player.SetTouches(Finger(0, 100, 100, dx: 5));
        Player.Frame();
        Assert.Equal(355f, model.localEulerAngles.y, 2);   // -5° about world up
        // The second finger's Began frame sets a baseline gap of 100 px.
        Player.SetTouches(Finger(0, 100, 100), Finger(1, 200, 100, TouchPhase.Began));
        Player.Frame();
        // A gap of 140 px, 40 px wider than the baseline.
        Player.SetTouches(Finger(0, 80, 100), Finger(1, 220, 100));
        Player.Frame();
        // No touches, then a frame, so the gesture ends before the next step.
        Player.SetTouches();
        Player.Frame();
    }

    [Fact]
    public void B4_SwipeScale_ScaleAndRotate()
    {
        SwipeScale swipe = Add<SwipeScale>("model");
        Assert.Equal(Vector3.one * 4, swipe.transform.localScale);   // enabled at size
        Drag(swipe.transform);
        Assert.Equal(4.2f, swipe.transform.localScale.x, 4);   // 40 px / 200
        // Turned 30° and then re-enabled: enabling SwipeScale puts the scale back to 4 and the yaw
        // to 0.
        swipe.transform.Rotate(Vector3.up * 30);
        swipe.enabled = false;
        swipe.enabled = true;
        Assert.Equal(Vector3.one * 4, swipe.transform.localScale);
        Assert.Equal(0f, swipe.transform.localEulerAngles.y, 2);
        // Destroyed, and a frame run, so it no longer reads touches once ScaleAndRotate is added.
        Object.Destroy(swipe.gameObject);
        Player.Frame();

        ScaleAndRotate turn = Add<ScaleAndRotate>("model");
        Drag(turn.transform);
        Assert.Equal(1.4f, turn.transform.localScale.x, 4);   // 40 px / 100
    }

    [Fact]
    public void B4_ScaleFloor()
    {
        // SwipeScale starts at 4 and loses 0.1 per 20 px, ScaleAndRotate starts at 1 and loses 0.2.
        foreach (var (type, step) in new[] { (typeof(SwipeScale), 0.1f), (typeof(ScaleAndRotate), 0.2f) })
        {
            Transform model = Go("model", null, type).transform;
            // Two fingers 1000 px apart, the second just landing, set the baseline.
            Player.SetTouches(Finger(0, 0, 0), Finger(1, 1000, 0, TouchPhase.Began));
            Player.Frame();
            // Forty frames, each 20 px closer, from 980 down to 200; without the floor, SwipeScale
            // would lose 4.0 and ScaleAndRotate 8.0.
            for (int gap = 980; gap >= 200; gap -= 20)
            {
                Player.SetTouches(Finger(0, 0, 0), Finger(1, gap, 0));
                Player.Frame();
            }
            Assert.InRange(model.localScale.x, 0.05f, 0.05f + step);   // a step under 0.05 is skipped
            Assert.Equal(model.localScale.x, model.localScale.z);
            float floor = model.localScale.x;
            Player.SetTouches(Finger(0, 0, 0), Finger(1, 220, 0));   // the baseline kept moving: spreading grows at once
            Player.Frame();
            // From the floor, one spread of 20 px adds exactly one step.
            Assert.Equal(floor + step, model.localScale.x, 4);
            Player.SetTouches();
            Object.Destroy(model.gameObject);
            Player.Frame();
        }
    }

    [Fact]
    public void B5_Swipe3()
    {
        Swipe3 swipe = Scene<Swipe3>();
        // Auto-select is turned off first, so the last check can show it is on again after the
        // swipe.
        EasyTouch.SetEnableAutoSelect(false);
        Player.Raise("On_SwipeStart", new Gesture { swipeVector = new Vector2(0, 5) });
        Assert.Equal("You start a swipe", swipe.swipeText.text);
        Player.Raise("On_Swipe", new Gesture { swipeVector = new Vector2(0, 30) });
        Player.Raise("On_Swipe", new Gesture { swipeVector = new Vector2(0, 2) });
        Assert.Equal(20f, swipe.trail.transform.eulerAngles.x, 2);   // 10° a move, whatever its length
        Player.Raise("On_SwipeEnd", new Gesture { swipe = EasyTouch.SwipeDirection.UpRight, swipeVector = new Vector2(30, 30) });
        // (30, 30) normalises to (0.71, 0.71), an angle of 45°.
        Assert.Equal("Last swipe : UpRight /  vector : (0.71, 0.71) / angle : 45.00", swipe.swipeText.text);
        Assert.True(EasyTouch.GetEnableAutoSelect());
    }

    // Sums the turn about y frame by frame over the given time.
    static float Spin(Transform model, float seconds)
    {
        float turned = 0, last = model.localEulerAngles.y;
        // Steps of 0.02 s; the 1e-4 margin keeps float error from adding one extra frame.
        for (float t = 0; t < seconds - 1e-4f; t += 0.02f)
        {
            Player.Frame();
            float y = model.localEulerAngles.y;
            // Adding 360 before the modulo counts a step across 0/360 as a small forward turn,
            // which holds only while each frame turns forward by less than 360°.
            turned += (y - last + 360f) % 360f;
            last = y;
        }
        return turned;
    }

    [Fact]
    public void B6_StartModel_StartModelBuild_OneScale()
    {
        GameObject model = Go("model");
        // Inactive while StartModel is added, so size is set before the component runs.
        model.SetActive(false);
        model.transform.localScale = Vector3.one * 0.1f;
        model.AddComponent<StartModel>().size = 2;
        model.SetActive(true);
        // Two full turns within 4.1 s, ending at size 2.
        Assert.Equal(720f, Spin(model.transform, 4.1f), 0);
        Assert.Equal(Vector3.one * 2, model.transform.localScale);

        GameObject build = Go("building");
        build.transform.localPosition = new Vector3(0, 5, 0);
        build.transform.localScale = Vector3.one * 0.1f;
        build.AddComponent<StartModelBuild>();
        // 1.4 s in, the building is still falling from y 5 and has neither grown nor turned.
        Player.Run(1.4f);
        Assert.InRange(build.transform.localPosition.y, 0.01f, 4.9f);   // dropping
        Assert.Equal(Vector3.one * 0.1f, build.transform.localScale);   // not grown yet
        Assert.Equal(0f, build.transform.localEulerAngles.y, 2);
        // The next 2.2 s turn it twice and leave it at the origin at full scale.
        Assert.Equal(720f, Spin(build.transform, 2.2f), 0);
        Assert.Equal(Vector3.zero, build.transform.localPosition);
        Assert.Equal(Vector3.one, build.transform.localScale);

        GameObject other = Go("other");
        other.transform.localScale = Vector3.one * 0.1f;
        other.AddComponent<StartModel>();
        OneScale one = other.AddComponent<OneScale>();
        Player.Run(1);
        Vector3 scale = other.transform.localScale;
        // 1 s in, the scale lies between 0.2 and 0.99, so it is still growing.
        Assert.InRange(scale.x, 0.2f, 0.99f);
        one.enabled = false;   // stops the tweens where they are
        Player.Run(4);
        Assert.Equal(scale, other.transform.localScale);

        // A model disabled midway stops its own tweens only.
        GameObject[] pair = { Go("first"), Go("second") };
        foreach (GameObject g in pair)
        {
            g.transform.localScale = Vector3.one * 0.1f;
            g.AddComponent<StartModel>();
        }
        // After 1 s the first object is disabled; 3.1 s later the second still reaches scale 1.
        Player.Run(1);
        pair[0].SetActive(false);
        Player.Run(3.1f);
        Assert.Equal(Vector3.one, pair[1].transform.localScale);
    }

    [Fact]
    public void B7_EnableFuc()
    {
        // run comes first, so it is the default clip.
        GameObject model = Model(out _, ("run", 1f), ("idle", 2f));
        Animation anim = model.GetComponent<Animation>();
        // Plays the default run; adding EnableFuc switches the model to idle.
        anim.Play();
        model.AddComponent<EnableFuc>();
        Assert.True(anim.IsPlaying("idle"));
        // run is played again, then the model is disabled and enabled: enabling puts idle back on.
        anim.Play("run");
        model.SetActive(false);
        model.SetActive(true);
        Assert.True(anim.IsPlaying("idle"));
    }

    [Fact]
    public void B8_ButtonMoveEvent_ButtonMoveEvent1()
    {
        var panel = Add<TweenPosition>("panel");   // the script's TweenPosition is NGUI's (global) one
        // Disabled so the tween waits for the button; it lasts 0.5 s.
        panel.enabled = false;
        panel.to = new Vector3(0, -300, 0);
        panel.duration = 0.5f;
        var move = Scene<ButtonMoveEvent>(("Tp", panel));
        GameObject button = Go("button", null, typeof(Button));
        button.GetComponent<Button>().onClick.AddListener(move.ButtonTp);
        // With no click, the panel is still at zero after 1 s.
        Player.Run(1);
        Assert.Equal(Vector3.zero, panel.transform.localPosition);
        Click(button);
        // 0.6 s covers the 0.5 s tween.
        Player.Run(0.6f);
        Assert.Equal(panel.to, panel.transform.localPosition);
        Click(button);
        Player.Run(0.6f);
        Assert.Equal(Vector3.zero, panel.transform.localPosition);

        Animation anim = Model(out _, ("b_kai", 0.5f), ("b_guan", 0.5f)).GetComponent<Animation>();
        var move1 = Scene<ButtonMoveEvent1>(("m_animation", anim));
        button.GetComponent<Button>().onClick.AddListener(move1.ButtonTp);
        // Clicks alternate: b_guan first, then b_kai.
        Click(button);
        Assert.True(anim.IsPlaying("b_guan"));
        Click(button);
        Assert.True(anim.IsPlaying("b_kai"));
    }

    [Fact]
    public void B9_UGUIPlaySound()
    {
        GameObject button = Go("button", null, typeof(Button));
        // Inactive while UGUIPlaySound is added, so its clip, volume and pitch are set before it
        // is enabled.
        button.SetActive(false);
        UGUIPlaySound sound = button.AddComponent<UGUIPlaySound>();
        Set(sound, ("audioClip", Clip("click", 0.3f)), ("volume", 0.5f), ("pitch", 1.5f));
        button.SetActive(true);
        Player.Frame();
        Click(button);
        Assert.Equal(new[] { "click" }, Player.Sounds);
        // The sound plays from a root object named NGUITools.PlaySound, which carries the given
        // volume and pitch.
        AudioSource source = Player.Roots.Single(o => o.name == "NGUITools.PlaySound").GetComponent<AudioSource>();
        Assert.Equal(0.5f, source.volume);
        Assert.Equal(1.5f, source.pitch);
    }

    [Fact]
    public void B10_DuiJiao()
    {
        Add<DuiJiao>("ARCamera");
        Player.Frame();
        // One frame after DuiJiao starts, the focus mode is continuous auto.
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.GetFocusMode());
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);   // the camera dropped it
        // A moved touch leaves the dropped focus mode alone; only a touch that begins sets
        // continuous auto again.
        Player.SetTouches(Finger(0, 10, 10, TouchPhase.Moved));
        Player.Frame();
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_NORMAL, CameraDevice.Instance.GetFocusMode());
        Player.SetTouches(Finger(0, 10, 10, TouchPhase.Began));
        Player.Frame();
        Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.GetFocusMode());
    }

    [Fact]
    public void B11_CubeSelect_MultiLayerUI_MutliFingersScreenTouch()
    {
        Add<CubeSelect>("CubeSelect");
        Player.Frame();
        Renderer a = Add<Renderer>("Cube"), b = Add<Renderer>("Cube"), sphere = Add<Renderer>("Sphere");
        var blue = new Color(60f / 255f, 143f / 255f, 201f / 255f);
        // A tap on a cube turns it red.
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = a.gameObject });
        Assert.Equal(Color.red, a.material.color);
        // Tapping the sphere, or nothing at all, leaves the selected cube red and the sphere
        // white.
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = sphere.gameObject });
        Player.Raise("On_SimpleTap", new Gesture());
        Assert.Equal(Color.red, a.material.color);
        Assert.Equal(Color.white, sphere.material.color);
        Player.Raise("On_SimpleTap", new Gesture { pickedObject = b.gameObject });
        // Selecting the second cube turns it red and the first one (60, 143, 201)/255.
        Assert.Equal(blue, a.material.color);
        Assert.Equal(Color.red, b.material.color);

        MultiLayerUI ui = Add<MultiLayerUI>("MultiLayerUI");
        ui.SetAutoSelect(false);
        ui.SetAutoUpdate(false);
        Assert.False(EasyTouch.GetEnableAutoSelect());
        Assert.False(EasyTouch.GetAutoUpdatePickedObject());
        ui.Layer1(true); ui.Layer2(true); ui.Layer3(true);
        // Layers 8, 9 and 10 plus bit 0 give 1 + 256 + 512 + 1024 = 1793.
        Assert.Equal(1 | 1 << 8 | 1 << 9 | 1 << 10, (int)EasyTouch.Get3DPickableLayer());
        ui.Layer2(false);
        // Removing layer 9 twice leaves the other bits as they were.
        ui.Layer2(false);
        Assert.Equal(1 | 1 << 8 | 1 << 10, (int)EasyTouch.Get3DPickableLayer());
        ui.Layer1(false); ui.Layer3(false);
        ui.SetAutoSelect(true);
        // With all three layers off, only bit 0, value 1, remains.
        Assert.Equal(1, (int)EasyTouch.Get3DPickableLayer());
        Assert.True(EasyTouch.GetEnableAutoSelect());

        Scene<MutliFingersScreenTouch>(("touchGameObject", Go("FingerTouch", null, typeof(FingerTouch))));
        Player.Raise("On_TouchStart", new Gesture { fingerIndex = 1, position = new Vector2(120, 340) });
        // A touch on a picked object adds no marker; Single below shows that only the first touch
        // made one.
        Player.Raise("On_TouchStart", new Gesture { fingerIndex = 2, position = new Vector2(5, 5), pickedObject = a.gameObject });
        GameObject marker = Player.Roots.Single(o => o.name == "FingerTouch(Clone)");
        // The marker sits at the touch position with z 5 and keeps finger index 1.
        Assert.Equal(new Vector3(120, 340, 5), marker.transform.position);
        Assert.Equal(1, marker.GetComponent<FingerTouch>().fingerId);
    }

    // MesgStr on the AR camera, turned to start before it is enabled.
    static MesgStr ArCamera(Vector3 start, float range = 180)
    {
        GameObject cam = Go("ARCamera");
        // Inactive while MesgStr is added and its limits set to ±range, so the camera is already
        // turned to start when MesgStr is enabled; readings then count from that start.
        cam.SetActive(false);
        MesgStr mesg = cam.AddComponent<MesgStr>();
        Set(mesg, ("m_Camera", cam.transform), ("xMax", range), ("xMix", -range), ("zMax", range), ("zMix", -range));
        cam.transform.eulerAngles = start;
        cam.SetActive(true);
        return mesg;
    }

    static Vector3 Turn(MesgStr mesg, Vector3 euler)
    {
        mesg.transform.eulerAngles = euler;
        Player.Frame();
        // One frame after the turn, the three rotation fields are read back as a vector.
        return new Vector3(mesg.m_RotationX, mesg.m_RotationY, mesg.m_RotationZ);
    }

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        // Within 0.05 in length, to allow for float error in the Euler round trip.
        Assert.True((expected - actual).magnitude < 0.05f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void B12_MesgStr()
    {
        MesgStr mesg = ArCamera(new Vector3(0, 30, 0));
        Assert.Equal(Vector3.zero, new Vector3(mesg.m_RotationX, mesg.m_RotationY, mesg.m_RotationZ));
        // With a start of 30, a yaw of 70 reads as +40 and a yaw of 0 as -30.
        AssertNear(new Vector3(0, 40, 0), Turn(mesg, new Vector3(0, 70, 0)));
        AssertNear(new Vector3(0, -30, 0), Turn(mesg, new Vector3(0, 0, 0)));
        AssertNear(new Vector3(0, -40, 0), Turn(mesg, new Vector3(0, 350, 0)));   // past 0: unwrapped
        // Starting at 350 and turning to 10 reads as +20, not -340.
        AssertNear(new Vector3(0, 20, 0), Turn(ArCamera(new Vector3(0, 350, 0)), new Vector3(0, 10, 0)));   // past 360 too
    }

    [Fact]
    public void B12_MesgStr_PitchRollClamps()
    {
        MesgStr mesg = ArCamera(Vector3.zero, 30);
        foreach (float angle in new[] { 20f, 60f, -20f, -60f })
        {
            // With limits of ±30, 60 reads as 30 and -60 as -30, while 20 and -20 pass through
            // unchanged.
            float expected = Mathf.Clamp(angle, -30, 30);
            AssertNear(new Vector3(expected, 0, 0), Turn(mesg, new Vector3(angle, 0, 0)));
            AssertNear(new Vector3(0, 0, expected), Turn(mesg, new Vector3(0, 0, angle)));
        }
        AssertNear(new Vector3(20, 0, 0), Turn(ArCamera(new Vector3(350, 0, 0), 30), new Vector3(10, 0, 0)));   // past 360
        AssertNear(new Vector3(0, 0, 20), Turn(ArCamera(new Vector3(0, 0, 350), 30), new Vector3(0, 0, 10)));
    }

    [Fact]
    public void B13_MyGetRotation()
    {
        GameObject parent = Go("parent");
        // The parent's 45° yaw is left out: m_initRotation holds the model's local angles, (10,
        // 90, 20).
        parent.transform.eulerAngles = new Vector3(0, 45, 0);
        GameObject model = Go("model", parent);
        model.transform.localEulerAngles = new Vector3(10, 90, 20);
        MyGetRotation rot = model.AddComponent<MyGetRotation>();
        Player.Frame();
        AssertNear(new Vector3(10, 90, 20), rot.m_initRotation);
    }
}

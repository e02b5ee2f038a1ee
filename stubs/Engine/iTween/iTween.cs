// Stand-in for iTween: ScaleTo, RotateTo and MoveTo run in engine time, with the Hash helper and Stop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutCubic }
    public enum LoopType { none }

    static readonly List<iTween> running = new List<iTween>();

    string property;    // "scale", "rotation" or "position": what the tween drives, and the args key for it
    Hashtable args;
    bool isLocal, begun;
    float time, delay, elapsed;
    EaseType easeType;
    Vector3 from, to;

    // Keys are matched ignoring case, so "easeType" and iTween's documented "easetype" are the same key.
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotation"); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "position"); }

    // Every tween running on target stops now and is destroyed at the end of the frame.
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in running.FindAll(t => t.gameObject == target))
        {
            tween.enabled = false;
            Destroy(tween);
        }
    }

    // iTween's defaults: time 1, delay 0, world space. Only looptype none exists here, so looptype is not read.
    static void Launch(GameObject target, Hashtable args, string property)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.property = property;
        tween.args = args;
        tween.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.easeType = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
        tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
    }

    void Awake() { running.Add(this); }
    void OnDestroy() { running.Remove(this); }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!begun)
        {
            // The start values are read when the delay is over; axes not given keep their current values.
            // Angles are plain numbers: RotateTo y 720 from 0 turns two full turns.
            begun = true;
            from = Read();
            to = args.Contains(property) ? (Vector3)args[property] : from;
            if (args.Contains("x")) to.x = Convert.ToSingle(args["x"]);
            if (args.Contains("y")) to.y = Convert.ToSingle(args["y"]);
            if (args.Contains("z")) to.z = Convert.ToSingle(args["z"]);
        }
        bool done = elapsed - delay >= time;
        float t = done ? 1f : (elapsed - delay) / time;
        if (easeType == EaseType.easeOutCubic) t = (t - 1f) * (t - 1f) * (t - 1f) + 1f;
        Write(from * (1f - t) + to * t);
        if (done) Destroy(this);
    }

    Vector3 Read()
    {
        if (property == "scale") return transform.localScale;
        if (property == "rotation") return isLocal ? transform.localEulerAngles : transform.eulerAngles;
        return isLocal ? transform.localPosition : transform.position;
    }

    void Write(Vector3 value)
    {
        if (property == "scale") transform.localScale = value;
        else if (property == "rotation" && isLocal) transform.localEulerAngles = value;
        else if (property == "rotation") transform.eulerAngles = value;
        else if (isLocal) transform.localPosition = value;
        else transform.position = value;
    }
}

// Stand-in for the Unity engine's player loop: messages, coroutines, time, the log, destruction, scene loading
// and Instantiate's copy of an object tree. StandIn.Player drives it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is always true in this stub, so a coroutine that yields any AsyncOperation goes
        /// on at its next check; in Unity it stays false until the operation has finished.
        /// </summary>
        public virtual bool isDone { get { return true; } }
        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingFor;
        internal int frame;
        internal float until;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { StandIn.Player.Write(message == null ? "Null" : message.ToString()); }
        /// <summary>
        /// The text is written as plain output with an "Error: " prefix; Unity keeps the message as
        /// given and logs it at error level.
        /// </summary>
        public static void LogError(object message) { StandIn.Player.Write("Error: " + message); }
    }

    static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                mb.Send("Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Send("OnEnable");
        }

        // The object went active or inactive in the hierarchy: its behaviours and those below it hear of it.
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (nowActive) Wake(mb);
                else
                {
                    if (mb.enabled && mb.awoken) mb.Send("OnDisable");
                    Stop(c => c.owner == mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.active) ActiveChanged(child.gameObject, nowActive);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.Where(which).ToArray()) co.done = true;
        }

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e.ToString()); more = false; }
            if (!more) { co.done = true; return; }
            co.waitingFor = co.routine.Current;
            co.frame = Time.frameCount;
            if (co.waitingFor is WaitForSeconds w) co.until = Time.time + w.seconds;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= co.until - 1e-5f && Time.frameCount > co.frame;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                default: return Time.frameCount > co.frame;
            }
        }

        internal static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            // Only Start and Update are sent in this stub; Unity also sends FixedUpdate and
            // LateUpdate every frame.
            foreach (string message in new[] { "Start", "Update" })
                foreach (GameObject go in objects.ToArray())
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                    {
                        if (mb.destroyed || !mb.enabled || !mb.awoken || !go.activeInHierarchy) continue;
                        if (message == "Start" && !mb.started) { mb.started = true; mb.Send("Start"); }
                        else if (message == "Update" && mb.started) mb.Send("Update");
                    }
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && !co.owner.destroyed && Ready(co)) Step(co);
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            SceneManager.EndOfFrame();
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) mb.Send("OnDisable");
                    mb.Send("OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            AssetBundle.loaded.Clear();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
        }
    }

    // Instantiate: the whole tree with every component, fields copied as the engine serializes them.
    static class Clone
    {
        internal static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToArray()) CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (copy.activeInHierarchy) Engine.ActiveChanged(copy, true);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = GameObject.Copy(source);
            copy.active = source.active;
            copy.layer = source.layer;
            map[source] = copy;
            copy.transform.m_Parent = parent;
            if (parent != null) parent.children.Add(copy.transform);
            foreach (Component c in source.components)
            {
                Component cc = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(object source, object copy, Dictionary<Object, Object> map)
        {
            bool engineType = true;
            for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType)
            {
                engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(source), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            // A UnityEvent field gets a new, empty event, so listeners set on the original in the
            // editor are not on the copy; Unity serializes those persistent listeners and the copy
            // keeps them.
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array a)
            {
                var c = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
                return c;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var c = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in list) c.Add(CopyValue(e, map));
                return c;
            }
            // Any other reference value, such as an instance of a plain serializable class, is
            // shared by the original and the copy here; Unity's serialization gives the copy its
            // own instance.
            return value;
        }
    }
}

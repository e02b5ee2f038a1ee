// Host side of the engine stand-in (not part of the engine's API): the example and the tests do the engine's
// and the phone's part through it. They run frames, register what each scene holds, set touches, keys and device
// state, hand a gesture to EasyTouch, and read what the device was asked to do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Player
    {
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Sounds = new List<string>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Movies = new List<string>();
        public static bool QuitRequested;
        public static bool Echo = true;

        internal static void Write(string line)
        {
            lock (Log) Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        // A new, empty player: no objects, no scenes, engine time 0, fresh data folders under root.
        public static void Reset(string root)
        {
            Engine.Reset();
            SceneManager.Reset();
            EasyTouch.Reset();
            Vuforia.CameraDevice.Reset();
            Log.Clear(); Sounds.Clear(); OpenedUrls.Clear(); Movies.Clear();
            QuitRequested = false;
            Input.touches.Clear();
            Input.keys.Clear();
            Platform = RuntimePlatform.Android;
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "persistent")).FullName;
            Application.streamingFolder = Directory.CreateDirectory(Path.Combine(root, "streaming")).FullName;
            Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        }

        public static RuntimePlatform Platform { set { Application.platform = value; } }
        public static NetworkReachability Reachability { set { Application.internetReachability = value; } }

        // Scenes in build order: the first added has build index 0. build makes the scene's objects.
        public static void AddScene(string name, Action build) { SceneManager.scenes.Add(new KeyValuePair<string, Action>(name, build)); }
        public static string Scene { get { return SceneManager.activeScene; } }
        public static GameObject[] Roots { get { return Engine.objects.Where(o => o.transform.parent == null).ToArray(); } }

        public static void Frame(float deltaTime = 0.02f) { Engine.Frame(deltaTime); }

        // Runs frames of engine time; real time passes too, so downloads can finish.
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Frame(deltaTime);
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 20, float deltaTime = 0.02f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                Frame(deltaTime);
                Thread.Sleep(1);
            }
            return true;
        }

        public static void SetTouches(params Touch[] touches) { Input.touches.Clear(); Input.touches.AddRange(touches); }
        public static void SetKey(KeyCode key, bool down) { if (down) Input.keys.Add(key); else Input.keys.Remove(key); }

        // The touch screen and ray picking are the device's: the host says which gesture happened on what.
        public static void Raise(string eventName, Gesture gesture) { EasyTouch.Raise(eventName, gesture); }
    }
}

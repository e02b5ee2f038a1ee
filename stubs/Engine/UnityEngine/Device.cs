// Stand-in for the Unity engine's view of the phone: Application, SystemInfo, Handheld, Input and touches.
// StandIn.Player sets the device state and reads what the device was asked to do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        internal static string streamingFolder;
        // On Android the streaming assets sit inside the package: a jar:file:// URL that only WWW reads, no file path.
        public static string streamingAssetsPath
        {
            get { return platform == RuntimePlatform.Android ? "jar:file://" + streamingFolder : streamingFolder; }
        }
        public static string temporaryCachePath { get; internal set; }
        public static RuntimePlatform platform { get; internal set; }
        public static NetworkReachability internetReachability { get; internal set; }
        /// <summary>
        /// Only sets the flag the host loop checks and returns, so the app keeps running, unlike
        /// Unity, where a player quits.
        /// </summary>
        public static void Quit() { StandIn.Player.QuitRequested = true; }
        public static void OpenURL(string url) { StandIn.Player.OpenedUrls.Add(url); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A new GUID for each run of the process, unlike Unity, which keeps one identifier per
        /// device.
        /// </summary>
        static readonly string id = Guid.NewGuid().ToString("N");
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string deviceUniqueIdentifier { get { return id; } }
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            StandIn.Player.Movies.Add(path);
            return true;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
    }
}

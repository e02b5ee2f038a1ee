// Stand-in for the Unity engine's UI and events (UnityEngine.UI, UnityEngine.Events) and scene management:
// components that keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void Invoke() { foreach (UnityAction call in m_Calls.ToArray()) call(); }
    }
}

// Present so that scripts may name the namespace; an empty namespace does not exist without a type in it.
namespace UnityEngine.Networking { static class Namespace { } }

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public int fontSize = 14;
        // One line of fontSize per line of text; nothing wraps, as no layout width is known here.
        public float preferredHeight { get { return string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length * fontSize * 1.15f; } }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Image : Behaviour
    {
        float m_FillAmount = 1;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp(value, 0, 1); } }
    }

    public class Scrollbar : Behaviour
    {
        float m_Value;
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, 0, 1); } }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static string activeScene;
        static Action pending;
        static string pendingName;

        public static void LoadScene(string sceneName)
        {
            int index = scenes.FindIndex(s => s.Key == sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            else LoadScene(index);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + sceneBuildIndex);
                return;
            }
            pendingName = scenes[sceneBuildIndex].Key;
            pending = scenes[sceneBuildIndex].Value;
        }

        // The load takes effect at the end of the frame: the scene's objects go and the new scene's are built.
        internal static void EndOfFrame()
        {
            if (pending == null) return;
            Action build = pending;
            pending = null;
            foreach (GameObject go in Engine.objects.ToArray().Where(g => g.transform.parent == null)) Engine.DestroyNow(go);
            activeScene = pendingName;
            build();
        }

        internal static void Reset() { scenes.Clear(); pending = null; activeScene = null; }
    }
}

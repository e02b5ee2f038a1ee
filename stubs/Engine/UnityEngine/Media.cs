// Stand-in for the Unity engine's media and assets: Animation, AudioSource, clips, Renderer, Gizmos, Resources,
// TextAsset, Texture2D. Nothing is drawn or heard: StandIn.Player records the sounds played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public float length { get; private set; }
        public AnimationClip() { }
        internal AnimationClip(string name, float length) { this.name = name; this.length = length; }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public float length { get; internal set; }
        public float time { get; internal set; }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        List<AnimationClip> m_Clips = new List<AnimationClip>();
        [NonSerialized] string m_Playing;
        [NonSerialized] float m_Start;

        public void AddClip(AnimationClip clip, string newName)
        {
            var named = new AnimationClip(newName, clip.length);
            m_Clips.Add(named);
            if (this.clip == null) this.clip = named;
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationClip c = m_Clips.Find(x => x.name == name);
                return c == null ? null : new AnimationState { name = name, length = c.length, time = m_Playing == name ? Time.time - m_Start : 0 };
            }
        }

        // Clips play once (the default wrap mode): one that has played for its length has stopped.
        public bool isPlaying { get { return m_Playing != null && Time.time - m_Start < this[m_Playing].length; } }
        public bool IsPlaying(string name) { return m_Playing == name && isPlaying; }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation)
        {
            if (this[animation] == null)
            {
                Debug.LogError("The AnimationState could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            m_Playing = animation;
            m_Start = Time.time;
            return true;
        }
        /// <summary>
        /// The clip switches at once in this stub; Unity blends from the playing clip to the new
        /// one over a short fade.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void Stop() { m_Playing = null; }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip(name, (float)lengthSamples / frequency); }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        [NonSerialized] float m_Start = -1;

        public bool isPlaying { get { return m_Start >= 0 && clip != null && Time.time - m_Start < clip.length; } }
        public void Play()
        {
            if (clip == null) return;
            m_Start = Time.time;
            StandIn.Player.Sounds.Add(clip.name);
        }
        public void Stop() { m_Start = -1; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) StandIn.Player.Sounds.Add(clip.name); }
    }

    public sealed class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material m_Material;
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
    }

    // Editor drawing: nothing to do in a player.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is unloaded in this stub, and the operation it returns is already done; Unity
        /// frees unused assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    public sealed class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
}

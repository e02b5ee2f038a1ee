// Stand-in for NGUI's NGUITools: PlaySound, which plays a clip once on one shared AudioSource.
using UnityEngine;

public static class NGUITools
{
    static AudioSource source;

    // The source's object is made on first use, and again if it was destroyed (by a scene load or a reset).
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        if (source == null) source = new GameObject("NGUITools.PlaySound").AddComponent<AudioSource>();
        source.volume = volume;
        source.pitch = pitch;
        source.PlayOneShot(clip);
        return source;
    }
}

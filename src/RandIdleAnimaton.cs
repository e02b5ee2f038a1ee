/*
 * Cycles the clips on one Animation, starting at id. Each clip is held for its length plus a
 * random 2 to 5 seconds before cross-fading to the next. Play interrupts the cycle with any named
 * clip, and PlayStartAnimation restarts it from the current clip.
 */
using UnityEngine;
using System.Collections;

public class RandIdleAnimaton : MonoBehaviour
{
    public Animation animation;
    public AnimationClip[] clips;

    public int id;
	// Use this for initialization
	void Start () {
        this.animation.CrossFade(this.clips[id].name);
        StartCoroutine("PlayAnimation");
	}
    IEnumerator PlayAnimation()
    {
        yield return new WaitForSeconds(this.clips[id].length + Random.Range(2f, 5f));
        // Wraps to the first clip after the last one: with 3 clips, id 2 becomes 3 and then resets
        // to 0.
        id++;
        if (id == this.clips.Length)
        {
            id = 0;
        }
        Debug.Log(this.id +"--"+ this.clips[id].name);
        this.animation.CrossFade(this.clips[id].name);
        // Each pass starts the next pass under the same coroutine name and then ends, so
        // StopCoroutine with that name halts the loop.
        StartCoroutine("PlayAnimation");
    }

    public void StopAnimation()
    {
        StopCoroutine("PlayAnimation");
    }

    public void PlayStartAnimation()
    {
        StopCoroutine("PlayAnimation");
        this.animation.CrossFade(this.clips[id].name);
        StartCoroutine("PlayAnimation");
    }

    public void Play(string str)
    {
        StopCoroutine("PlayAnimation");
        this.animation.CrossFade(str);
    }
}

// Stand-in for NGUI's UITweener: the base of the tweens, playing a factor between 0 (from) and 1 (to) over duration.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    float factor;
    float direction = 1f;

    public void PlayForward() { Play(1f); }
    public void PlayReverse() { Play(-1f); }

    void Play(float towards)
    {
        direction = towards;
        enabled = true;
    }

    // Back to the start of the current direction (from when playing forward, to in reverse), applied at once.
    public void ResetToBeginning()
    {
        factor = direction > 0f ? 0f : 1f;
        OnUpdate(factor);
    }

    // As in NGUI, an enabled tween plays; it turns itself off at the end.
    void Update()
    {
        factor = Mathf.Clamp(factor + (duration > 0f ? direction * Time.deltaTime / duration : direction), 0f, 1f);
        OnUpdate(factor);
        if (direction > 0f ? factor >= 1f : factor <= 0f) enabled = false;
    }

    protected abstract void OnUpdate(float factor);

    // Written so that factor 0 gives exactly a and factor 1 exactly b.
    protected static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a * (1f - t) + b * t; }
}

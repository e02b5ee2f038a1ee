// Stand-in for NGUI's TweenAlpha: tweens the alpha value from from to to (there is no widget to draw it on).
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    public float value = 1f;

    protected override void OnUpdate(float factor) { value = from * (1f - factor) + to * factor; }
}

// Stand-in for NGUI's TweenPosition: tweens transform.localPosition from from to to.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    protected override void OnUpdate(float factor) { transform.localPosition = Lerp(from, to, factor); }
}

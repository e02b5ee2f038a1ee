// Stand-in for uTools' TweenPosition: the same localPosition tween as NGUI's, on the shared UITweener base.
using UnityEngine;

namespace uTools
{
    public class TweenPosition : UITweener
    {
        public Vector3 from, to;

        protected override void OnUpdate(float factor) { transform.localPosition = Lerp(from, to, factor); }
    }
}

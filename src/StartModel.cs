/*
 * Each time the object is enabled, iTween scales it to size and spins it to local y 720 over 4
 * seconds; disabling stops its tweens.
 */
using UnityEngine;

public class StartModel : MonoBehaviour {

    public float size = 1.0f;
    private void OnEnable()
    {
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * size, "time", 4f, "easeType", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none));
        iTween.RotateTo(gameObject, iTween.Hash("y", 720, "time", 4f, "easeType", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none, "islocal", true));
    }
    private void OnDisable()
    {
        iTween.Stop(gameObject);
    }
}

/*
 * On enable, iTween lowers the object to local y 0 over 2 seconds. From 1.5 seconds in, it also
 * scales the object to unit size and turns it to local y 720. Disabling stops all three tweens.
 */
using UnityEngine;

public class StartModelBuild : MonoBehaviour
{

    private void OnEnable()
    {
        iTween.MoveTo(gameObject, iTween.Hash("y", 0, "time", 2f, "easeType", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none, "islocal", true));
        iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "delay", 1.5f, "time", 2f, "easeType", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none));
        iTween.RotateTo(gameObject, iTween.Hash("y", 720, "delay", 1.5f, "time", 2f, "easeType", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none, "islocal", true));
    }
    private void OnDisable()
    {
        iTween.Stop(gameObject);
    }
}

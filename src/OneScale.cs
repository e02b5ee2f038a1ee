/*
 * Stops every iTween on this object when it is disabled.
 */
using UnityEngine;

public class OneScale : MonoBehaviour {
    public void OnEnable()
    {
    }
    void OnDisable()
    {
        iTween.Stop(gameObject);
    }

}

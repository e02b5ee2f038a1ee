/*
 * Crossfades this object's Animation to idle each time the object is enabled.
 */
using UnityEngine;

public class EnableFuc : MonoBehaviour {

	void OnEnable () {
        GetComponent<Animation>().CrossFade("idle");
	}

}

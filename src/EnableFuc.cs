using UnityEngine;

public class EnableFuc : MonoBehaviour {

	public EnableFuc () {
	
	}
	
	void OnEnable () {
        GetComponent<Animation>().CrossFade("idle");
	}

}

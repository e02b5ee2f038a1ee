using UnityEngine;

public class APPQuite : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// GetKey fires every frame while held; Escape is Android's back key.
		if (Input.GetKey (KeyCode.Escape)) {
			Application.Quit ();
		}
	}
}

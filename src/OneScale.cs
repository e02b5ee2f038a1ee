using UnityEngine;

public class OneScale : MonoBehaviour {
	public OneScale () {
	
	}
    public void OnEnable()
    {
    }
    void OnDisable()
    {
        iTween.Stop(gameObject);
    }

}

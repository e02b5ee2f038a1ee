/*
 * On each touch start that hits no picked object, it spawns a copy of touchGameObject at the world
 * point GetTouchToWorldPoint gives for 5. It then passes the finger index to the copy's
 * FingerTouch component.
 */
using UnityEngine;

public class MutliFingersScreenTouch : MonoBehaviour
{
	public GameObject touchGameObject;

	
	void OnEnable()
	{
		EasyTouch.On_TouchStart += On_TouchStart;
	}
		
	void OnDisable()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
	}

	void OnDestroy()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
	}
	
	void On_TouchStart(Gesture gesture)
	{
        //check if touch a picked object
        if (gesture.pickedObject == null){
			
			Vector3 pos = gesture.GetTouchToWorldPoint(5f);
			GameObject touch = (GameObject)Instantiate(touchGameObject, pos, Quaternion.identity);
			// touchGameObject must carry a FingerTouch component, or this call throws.
			touch.GetComponent<FingerTouch>().InitTouch(gesture.fingerIndex);
		}
	}
}

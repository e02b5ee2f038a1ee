/*
 * Shows EasyTouch swipe feedback: a Text label announces the start of each swipe and, at the end,
 * shows its direction, normalized vector and angle. While a swipe is in progress, a separate trail
 * object is rotated. The handlers are subscribed in OnEnable and removed in both OnDisable and
 * OnDestroy. The three touch handlers are subscribed but have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class Swipe3 : MonoBehaviour
{

    public GameObject trail;
    public Text swipeText; 

    void OnEnable()
    {

        // ubscribe to events
        EasyTouch.On_SwipeStart += On_SwipeStart;
        EasyTouch.On_Swipe += On_Swipe;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;

        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;
    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_SwipeStart -= On_SwipeStart;
        EasyTouch.On_Swipe -= On_Swipe;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;

        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
    }

    // Touch Events
    void On_TouchStart(Gesture gesture)
    {
    }

    void On_TouchDown(Gesture gesture)
    {
    }

    void On_TouchUp(Gesture gesture)
    {
    }

    void On_SwipeStart(Gesture gesture)
    {
        swipeText.text = "You start a swipe";
    }
		
    // While swiping set the rotation of the trail
    void On_Swipe(Gesture gesture)
    {
        // Each event turns the trail 10 degrees in world space. A swipe with normalized vector
        // (1,0) turns it −10 degrees about Y, and (0,1) turns it +10 degrees about X.
        trail.transform.Rotate(new Vector3(gesture.swipeVector.normalized.y * 10,-gesture.swipeVector.normalized.x * 10, 0 ),Space.World);
    }

    void On_SwipeEnd(Gesture gesture)
    {
        // This is a static EasyTouch setting, so it turns auto select back on for every listener
        // when any swipe ends.
        EasyTouch.SetEnableAutoSelect( true);

        float angle = gesture.GetSwipeOrDragAngle();
        // The "f2" format rounds the angle to two decimals, so 45 prints as 45.00.
        swipeText.text = "Last swipe : " + gesture.swipe.ToString() + " /  vector : " + gesture.swipeVector.normalized + " / angle : " + angle.ToString("f2");
    }

}

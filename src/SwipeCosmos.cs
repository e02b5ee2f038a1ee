/*
 * Scales the attached object uniformly with pinch gestures: pinching out grows it without limit,
 * and pinching in shrinks it only while its x scale is at least 0.5.
 */
using UnityEngine;

public class SwipeCosmos : MonoBehaviour
{
    float speed = 0.05f;
    void OnEnable()
    {
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;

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
        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;

    }


    void On_PinchIn(Gesture gesture)
    {
        if (transform.localScale.x >= 0.5f)
        {
            // With deltaTime 0.02, deltaPinch 20 and speed 0.05, s is 0.02; the check comes before
            // subtracting, so one step may end just under 0.5.
            float s =  Time.deltaTime * gesture.deltaPinch * speed;
            Vector3 scale = transform.localScale;
            transform.localScale = new Vector3(scale.x - s, scale.y - s, scale.z - s);
        }
        
    }

    void On_PinchOut(Gesture gesture)
    {
        float s =Time.deltaTime * gesture.deltaPinch* speed;
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(scale.x + s, scale.y + s, scale.z +s);
    }
}

/*
 * Lets a user resize this object with EasyTouch pinch gestures and passes its modelID to
 * m_startInfo. OnEnable calls GetModelMssage and then subscribes the gesture handlers. OnDisable
 * and OnDestroy both remove them, and removing a C# delegate that is not attached does nothing, so
 * running both is harmless. Each pinch handler changes all three axes by the same amount, so the
 * proportions stay the same.
 */
using UnityEngine;
using Vuforia;

public class Swipe1 : MonoBehaviour {

    public int modelID;

    public StartInfo m_startInfo;

    /// <summary>
    /// 速度
    /// </summary>
    float speed = 0.07f;

    private void OnEnable()
    {
        // m_startInfo is a public field that must be assigned before the object is enabled, or
        // this call throws a NullReferenceException.
        m_startInfo.GetModelMssage(modelID);
        // ubscribe to events
        EasyTouch.On_SimpleTap += On_SimpleTap;
        EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
    }

    void OnDisable() {
        UnsubscribeEvent();
    }

    void OnDestroy(){
        UnsubscribeEvent();
    }

    void UnsubscribeEvent(){
    	EasyTouch.On_SimpleTap -= On_SimpleTap;
        EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
    	EasyTouch.On_PinchIn -= On_PinchIn;
    	EasyTouch.On_PinchOut -= On_PinchOut;
    }

    public void OnModelLost()
    {
        m_startInfo.ModelLost(modelID);
    }


	void On_SimpleTap(Gesture gesture)
	{
		// Is it me ?
		if( gesture.pickedObject == gameObject )
		{
		}
	}

    void On_TouchStart2Fingers(Gesture gesture)
    {
        // These are static EasyTouch settings, so once two fingers touch, twist stays off and
        // pinch stays on for every subscriber.
        EasyTouch.SetEnableTwist(false);
        EasyTouch.SetEnablePinch(true);
    }

    void On_PinchIn(Gesture gesture)
    {
        // The check runs before the step is taken, so one step can end below 0.3, for example 0.31
        // − 0.014 = 0.296, and after that pinching in is ignored.
        if (transform.localScale.x >= 0.3f)
        {
            // 计算偏移量
            float _offset = Time.deltaTime * gesture.deltaPinch * speed;

            // With deltaTime 0.02 and deltaPinch 10, the step is 0.02 × 10 × 0.07 = 0.014 per
            // axis.
            Vector3 oldScale = transform.localScale;
            transform.localScale = new Vector3(oldScale.x - _offset, oldScale.y - _offset, oldScale.z - _offset);
        }
    }

    void On_PinchOut(Gesture gesture)
    {
        // 计算偏移量
        float _offset = Time.deltaTime * gesture.deltaPinch * speed;

        Vector3 oldScale = transform.localScale;
        // Growing has no upper bound and uses the same deltaTime × deltaPinch × speed step.
        transform.localScale = new Vector3(oldScale.x + _offset, oldScale.y + _offset, oldScale.z + _offset);

    }
}

/*
 * Lets a user scale this object with EasyTouch pinches and reports its modelID to a StartInfoSea1
 * when it is enabled. OnEnable calls GetModelMssage first and then subscribes four gesture
 * handlers. OnDisable and OnDestroy both unsubscribe them, and a repeated removal of a C# delegate
 * has no effect. Pinch-in shrinks all axes by the same step and pinch-out grows them by that step.
 */
using UnityEngine;
using Vuforia;

public class SwipeSea1 : MonoBehaviour {

    public int modelID;

    public StartInfoSea1 m_startInfo;

    /// <summary>
    /// 速度
    /// </summary>
    float speed = 0.07f;

    private void OnEnable()
    {
        // Assign m_startInfo in the Inspector. If it is null, this throws and the handlers are
        // never subscribed.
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
        // This changes EasyTouch globally through static calls: from now on, two-finger input is
        // reported as pinch, not twist.
        EasyTouch.SetEnableTwist(false);
        EasyTouch.SetEnablePinch(true);
    }

    void On_PinchIn(Gesture gesture)
    {
        // The limit is tested before subtracting, so the result can end up slightly under 0.3, for
        // example 0.305 − 0.014 = 0.291.
        if (transform.localScale.x >= 0.3f)
        {
            // 计算偏移量
            float _offset = Time.deltaTime * gesture.deltaPinch * speed;

            // At deltaTime 0.02 with deltaPinch 10, the step is 0.014 on every axis.
            Vector3 oldScale = transform.localScale;
            transform.localScale = new Vector3(oldScale.x - _offset, oldScale.y - _offset, oldScale.z - _offset);
        }
    }

    void On_PinchOut(Gesture gesture)
    {
        // 计算偏移量
        float _offset = Time.deltaTime * gesture.deltaPinch * speed;

        Vector3 oldScale = transform.localScale;
        // Pinching out uses the same step with no upper limit.
        transform.localScale = new Vector3(oldScale.x + _offset, oldScale.y + _offset, oldScale.z + _offset);

    }
}

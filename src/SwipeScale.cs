/*
 * Rotates this object with one finger and scales it with two, reading Unity's Input touches
 * directly every frame. OnEnable sets the scale to size on all axes and clears the rotation. When
 * a second finger first touches, Update only stores both touch positions. On later frames it
 * compares the old and new distance between the two fingers to get a scale change, then stores the
 * new positions for the next frame. The EasyTouch-style handlers at the end rotate or scale the
 * object from a Gesture.
 */
using UnityEngine;

public class SwipeScale : MonoBehaviour {

    /// <summary>
    /// This field and oldTouch2 hold the previous frame's two-finger positions. They are only
    /// meaningful after a frame in which the second touch began.
    /// </summary>
    private Touch oldTouch1;  //上次触摸点1(手指1)
    private Touch oldTouch2;  //上次触摸点2(手指2)

    public float size = 4f;

    float rotateSpeedModifier = 3f;
    /// <summary>
    /// 速度
    /// </summary>
    float speed = 0.07f;

    void OnEnable(){
        // With size 4, the object starts at (4,4,4).
        transform.localScale = Vector3.one * size;
        transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    void OnDisable() {
        UnsubscribeEvent();
    }
    
    void OnDestroy(){
        UnsubscribeEvent();
    }

    void UnsubscribeEvent(){
    }

    //滑动物体，模拟地球旋转
    void Update()
    {
        if (Input.touchCount <= 0) return;  //没有触摸退出

        // Dragging right makes deltaPos.x positive, which turns the object about world down.
        // Vertical drags turn it about world right. One pixel of movement gives one degree.
        if (Input.touchCount == 1)  //单点触摸每帧按一定速度旋转物体
        {
            Touch touch = Input.GetTouch(0);
            Vector2 deltaPos = touch.deltaPosition;
            transform.Rotate(Vector3.down * deltaPos.x, Space.World);
            transform.Rotate(Vector3.right * deltaPos.y, Space.World);
            return;
        }

        // When there are more than two touches, only the first two are read.
        Touch newTouch1 = Input.GetTouch(0);
        Touch newTouch2 = Input.GetTouch(1);
        //第2点刚开始接触屏幕, 只记录，不做处理
        if (newTouch2.phase == TouchPhase.Began)
        {
            oldTouch2 = newTouch2;
            oldTouch1 = newTouch1;
            return;
        }

        //计算老的两点距离和新的两点间距离，变大要放大模型，变小要缩放模型
        float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position);
        float newDistance = Vector2.Distance(newTouch1.position, newTouch2.position);

        //两个距离之差，为正表示放大手势， 为负表示缩小手势
        float offset = newDistance - oldDistance;

        //放大因子， 一个像素按 0.005倍来算(200可调整)
        float scaleFactor = offset / 200f;
        // If the fingers move from 100 to 140 pixels apart, offset is 40 and scaleFactor is 0.2,
        // so scale 1 becomes 1.2.
        Vector3 localScale = transform.localScale;
        Vector3 scale = new Vector3(localScale.x + scaleFactor,
         localScale.y + scaleFactor,
        localScale.z + scaleFactor);

        //在什么情况下进行缩放
        if (scale.x >= 0.05f && scale.y >= 0.05f && scale.z >= 0.05f)
        {
            //最小缩放到 0.05 倍
            transform.localScale = scale;
        }

        //记住最新的触摸点，下次使用
        oldTouch1 = newTouch1;
        oldTouch2 = newTouch2;
    }

    void On_Swipe(Gesture gesture)
    {
        // Turns the object by up to 3 degrees per event, about world X from the swipe's y and
        // about world Y from the negated x.
        transform.Rotate(new Vector3(gesture.swipeVector.normalized.y * rotateSpeedModifier, -gesture.swipeVector.normalized.x * rotateSpeedModifier, 0), Space.World);
    }

    void On_PinchIn(Gesture gesture)
    {
        // Shrinking stops once x is below 0.3. The step is deltaTime × deltaPinch × 0.07.
        if (transform.localScale.x >= 0.3f)
        {
            // 计算偏移量
            float _offset = Time.deltaTime * gesture.deltaPinch * speed;

            Vector3 oldScale = transform.localScale;
            transform.localScale = new Vector3(oldScale.x - _offset, oldScale.y - _offset, oldScale.z - _offset);
        }
    }

    void On_PinchOut(Gesture gesture)
    {
        // 计算偏移量
        float _offset = Time.deltaTime * gesture.deltaPinch * speed;

        Vector3 oldScale = transform.localScale;
        transform.localScale = new Vector3(oldScale.x + _offset, oldScale.y + _offset, oldScale.z + _offset);
    }
}

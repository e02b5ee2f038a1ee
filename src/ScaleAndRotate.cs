/*
 * Rotates this object with a one-finger drag and scales it with a two-finger pinch.
 */
using UnityEngine;

public class ScaleAndRotate : MonoBehaviour {

	Touch oldTouch1;  //第一根手指  
	Touch oldTouch2;  //第二根手指  


	// Update is called once per frame
	void Update () {

		if (Input.touchCount <= 0)
		{
			return;
		}
		
		if (Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);  
			Vector2 deltaPos = touch.deltaPosition;
			// Horizontal drag turns the object about the world vertical axis and vertical drag
			// about the world right axis, one degree per pixel moved this frame.
			transform.Rotate(Vector3.down * deltaPos.x, Space.World);  
			transform.Rotate(Vector3.right * deltaPos.y, Space.World);  
			return;
		}
		Touch newTouch1 = Input.GetTouch(0);  
		Touch newTouch2 = Input.GetTouch(1);  
		
		//第二点刚开始接触屏幕, 只记录，不做处理  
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
		
		//放大因子， 一个像素按 0.01倍来算(100可调整)  
		float scaleFactor = offset / 100f;  
		Vector3 localScale = transform.localScale;  
		Vector3 scale = new Vector3(localScale.x + scaleFactor,   
		                            localScale.y + scaleFactor,   
		                            localScale.z + scaleFactor);  
		
		//在什么情况下进行缩放?缩放倍数在什么范围内?可婷须处理  
		if(scale.x >= 0.05f && scale.y >= 0.05f && scale.z >= 0.05f)  
		{  
			transform.localScale = scale;  
		}  
		
		//记住最新的触摸点，下次使用  
		oldTouch1 = newTouch1;  
		oldTouch2 = newTouch2;  
	}
}

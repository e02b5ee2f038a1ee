// Stand-in for EasyTouch's Gesture: what a touch gesture hands to the event handlers.
using System;
using UnityEngine;

public class Gesture
{
    public int fingerIndex;
    public Vector2 position;
    public GameObject pickedObject;
    public float deltaPinch;
    public Vector2 swipeVector;
    public EasyTouch.SwipeDirection swipe;

    // Degrees counter-clockwise from the right, -180 to 180.
    public float GetSwipeOrDragAngle() { return MathF.Atan2(swipeVector.y, swipeVector.x) * Mathf.Rad2Deg; }

    // EasyTouch projects through the camera; there is none here, so the screen point is kept as x, y at depth z.
    public Vector3 GetTouchToWorldPoint(float z) { return new Vector3(position.x, position.y, z); }
}

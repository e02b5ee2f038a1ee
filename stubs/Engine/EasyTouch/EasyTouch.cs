// Stand-in for EasyTouch: its static gesture events and settings; the host raises the gestures it detects.
using System;
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
    public enum SwipeDirection { None, Left, Right, Up, Down, UpLeft, UpRight, DownLeft, DownRight, Other }

    public delegate void SimpleTapHandler(Gesture gesture);
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void TouchDownHandler(Gesture gesture);
    public delegate void TouchUpHandler(Gesture gesture);
    public delegate void TouchStart2FingersHandler(Gesture gesture);
    public delegate void PinchInHandler(Gesture gesture);
    public delegate void PinchOutHandler(Gesture gesture);
    public delegate void SwipeStartHandler(Gesture gesture);
    public delegate void SwipeHandler(Gesture gesture);
    public delegate void SwipeEndHandler(Gesture gesture);

    public static event SimpleTapHandler On_SimpleTap;
    public static event TouchStartHandler On_TouchStart;
    public static event TouchDownHandler On_TouchDown;
    public static event TouchUpHandler On_TouchUp;
    public static event TouchStart2FingersHandler On_TouchStart2Fingers;
    public static event PinchInHandler On_PinchIn;
    public static event PinchOutHandler On_PinchOut;
    public static event SwipeStartHandler On_SwipeStart;
    public static event SwipeHandler On_Swipe;
    public static event SwipeEndHandler On_SwipeEnd;

    static bool enableTwist, enablePinch, autoSelect, autoUpdatePickedObject;
    static LayerMask pickableLayers3D;

    static EasyTouch() { Reset(); }

    /// <summary>
    /// These setters only store the flag for the matching getter; Raise fires pinch and every other
    /// event whatever the flags hold, unlike EasyTouch, where turning pinch or twist off stops
    /// those gestures being detected.
    /// </summary>
    public static void SetEnableTwist(bool enable) { enableTwist = enable; }
    public static bool GetEnableTwist() { return enableTwist; }
    public static void SetEnablePinch(bool enable) { enablePinch = enable; }
    public static bool GetEnablePinch() { return enablePinch; }
    public static void SetEnableAutoSelect(bool enable) { autoSelect = enable; }
    public static bool GetEnableAutoSelect() { return autoSelect; }
    public static void SetAutoUpdatePickedObject(bool value) { autoUpdatePickedObject = value; }
    public static bool GetAutoUpdatePickedObject() { return autoUpdatePickedObject; }
    public static void Set3DPickableLayer(LayerMask mask) { pickableLayers3D = mask; }
    public static LayerMask Get3DPickableLayer() { return pickableLayers3D; }

    // No handlers; the defaults: twist, pinch, auto-select and auto-update on, 3D picking on the Default layer only.
    internal static void Reset()
    {
        On_SimpleTap = null; On_TouchStart = null; On_TouchDown = null; On_TouchUp = null; On_TouchStart2Fingers = null;
        On_PinchIn = null; On_PinchOut = null; On_SwipeStart = null; On_Swipe = null; On_SwipeEnd = null;
        enableTwist = enablePinch = autoSelect = autoUpdatePickedObject = true;
        pickableLayers3D = 1 << 0;
    }

    // The touch screen and ray picking are the device's: the host says which event happened, by its name.
    internal static void Raise(string eventName, Gesture gesture)
    {
        switch (eventName)
        {
            case "On_SimpleTap": On_SimpleTap?.Invoke(gesture); break;
            case "On_TouchStart": On_TouchStart?.Invoke(gesture); break;
            case "On_TouchDown": On_TouchDown?.Invoke(gesture); break;
            case "On_TouchUp": On_TouchUp?.Invoke(gesture); break;
            case "On_TouchStart2Fingers": On_TouchStart2Fingers?.Invoke(gesture); break;
            case "On_PinchIn": On_PinchIn?.Invoke(gesture); break;
            case "On_PinchOut": On_PinchOut?.Invoke(gesture); break;
            case "On_SwipeStart": On_SwipeStart?.Invoke(gesture); break;
            case "On_Swipe": On_Swipe?.Invoke(gesture); break;
            case "On_SwipeEnd": On_SwipeEnd?.Invoke(gesture); break;
            default: throw new ArgumentException("EasyTouch has no event " + eventName);
        }
    }
}

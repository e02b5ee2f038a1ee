// Stand-in for EasyTouch's FingerTouch example script: the marker made for a touch, keeping its finger index.
using UnityEngine;

public class FingerTouch : MonoBehaviour
{
    public int fingerId;

    public void InitTouch(int ind) { fingerId = ind; }
}

/*
 * Each call flips isPlay and plays the position tween forward or back, so the first call moves it
 * forward.
 */
using UnityEngine;
using uTools;

public class ButtonMoveEvent : MonoBehaviour
{
    public TweenPosition Tp;
    bool isPlay;
   
    public void ButtonTp()
    {
        isPlay = !isPlay;
        if (isPlay)
        {
            Tp.PlayForward();
        }
        else
        {
            Tp.PlayReverse();
        }
    }
}

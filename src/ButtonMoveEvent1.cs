/*
 * Each call flips isPlay and crossfades the animation; isPlay starts true, so the first call plays
 * b_guan and the next plays b_kai.
 */
using UnityEngine;

public class ButtonMoveEvent1 : MonoBehaviour
{
    public Animation m_animation;
    bool isPlay=true;
    public void ButtonTp()
    {
        isPlay = !isPlay;
        if (isPlay)
        {
            m_animation.CrossFade("b_kai");
        }
        else
        {
            m_animation.CrossFade("b_guan");
        }
    }
}

/*
 * Handles the settings buttons. Each click is dispatched on the index stored on the button's id
 * component, to open or close one of two windows, open a web page, or toggle the background audio.
 */
using UnityEngine;

public class MainSetButton : MonoBehaviour
{
    public GameObject[] buttons;
    public GameObject[] windows;
    public AudioSource m_Audio;
    // Use this for initialization
    void Start()
    {
        foreach (var item in buttons)
        {
            UIEventListener.Get(item).onClick = OnClick;
        }
    }

    void OnClick(GameObject button)
    {
        // Indexes 1 and 4 open and close windows[0], 2 and 3 open and close windows[1], and 0 or
        // any index above 6 does nothing.
        switch (button.GetComponent<id>().index)
        {
            case 0:
                //退出
                break;
            case 1:
                //版权信息
                windows[0].SetActive(true);
                break;
            case 2:
                //分享
                windows[1].SetActive(true);
                break;
            case 3:
                //分享关
                windows[1].SetActive(false);
                break;
            case 4:
                windows[0].SetActive(false);
                break;
            case 5:
                Application.OpenURL("http://v.qq.com/x/page/e0506elhjw8.html");
                break;
            case 6:
                if (m_Audio.isPlaying)
                {
                    m_Audio.Stop();
                    // The sprite name follows the new audio state, so the icon matches after each
                    // toggle.
                    button.GetComponent<UISprite>().spriteName = "but_sound1";
                }
                else
                {
                    m_Audio.Play();
                    button.GetComponent<UISprite>().spriteName = "but_sound";
                }
                break;
        }
    }
}

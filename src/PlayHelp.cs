/*
 * Pages a panel sideways with an NGUI spring: buttons whose index reads 0 step one page forward,
 * index 1 steps one page back, and the current page is held in value.
 */
using UnityEngine;

public class PlayHelp : MonoBehaviour
{

    public GameObject[] buttons;

    int value;

    // Use this for initialization
    void Start()
    {
        foreach (var v in this.buttons)
        {
            UIEventListener.Get(v).onClick = OnClick;
        }
    }

    void OnClick(GameObject button)
    {
        switch (button.GetComponent<id>().index)
        {
            case 0:
                value++;
                // value is kept in 0..3, and stepping past either end clamps it without starting a
                // spring. Page 2 springs the panel to x = 2 * -800 = -1600.
                if (value >= 4)
                {
                    value = 3;
                }
                else
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(value * -800, 0, 0), 8);
                }

                break;
            case 1:
                value--;
                if (value <= -1)
                {
                    value = 0;
                }
                else
                {
                    SpringPanel.Begin(this.gameObject, new Vector3(value * -800, 0, 0), 8);
                }
                break;
            default:
                break;
        }
    }
}

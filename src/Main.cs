/*
 * Runs the main menu: it plays an intro movie while StaticVaule.isPlay is set, and passes clicks
 * on each listed button to that button's AssetBundleLoad. Until StaticVaule.isActive is set, a
 * warning panel replaces those clicks.
 */
using System.Collections.Generic;
using UnityEngine;

public class Main : MonoBehaviour
{
    public GameObject WarningObj;
    public GameObject[] buttons;
    public List<int> loadIDList = new List<int>();//未执行的按钮
    bool isDown;
    void Awake()
    {
        if (StaticVaule.isPlay)
        {
            Handheld.PlayFullScreenMovie("bg2.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
            // Clearing the shared flag keeps the movie from playing again when this scene is
            // reloaded.
            StaticVaule.isPlay = false;
        }
    }
    // Use this for initialization  
    void Start()
    {
        foreach (var item in buttons)
        {
            UIEventListener.Get(item).onClick = OnClick;
        }
    }
    void DownNextFile()
    {
        for (int i = 0; i < loadIDList.Count; i++)
        {
        }
    }

    void OnClick(GameObject button)
    {
        if (!StaticVaule.isActive)
        {
            if (!WarningObj.activeSelf)
            {
                WarningObj.SetActive(true);
                // The text is set only when the panel is first shown. It asks the user to verify
                // through the top right corner.
                WarningObj.transform.GetChild(0).Find("Label").GetComponent<UILabel>().text = "请点击右上角进行正版验证!";
            }
        }
        else
        {
            if (button.GetComponent<AssetBundleLoad>() != null)
            {
                // Buttons without an AssetBundleLoad ignore the click.
                button.GetComponent<AssetBundleLoad>().LoadingScene();
            }
        }
    }




}

/*
 * Reads two JSON files from StreamingAssets/arjson in Start. The content file builds buttons that
 * slide in the top window and show each entry's "Content". When isPlay is true, the animator file
 * builds buttons that crossfade m_Animation to the named clip and later give control back to
 * RandIdleAnimaton. Otherwise textObj is shown instead. Each button stores its array index in its
 * id component, and the click handlers use that index to look entries up in data or animatorData.
 */
using UnityEngine; 
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine.UI;
public class WindowsSetting : MonoBehaviour {
        public GameObject textObj;
        public Scrollbar m_Scrollbar;
        public RectTransform rect;
        public TweenPosition tp_TopWindows;
        public GameObject btnObj;
        public GameObject btnParent;
        private JsonData data;
        public Text dataText;
        public GameObject btnAnimatorParent;
        private JsonData animatorData;
        public Animation m_Animation;
        private int animateID=0;
        public GameObject Model;
        public AudioClip clip;
        /// <summary>
        /// True builds the animation buttons and hides textObj; false skips them and shows textObj.
        /// </summary>
        public bool isPlay=true;

        /// <summary>
        /// Names are appended after "/arjson/" in LoadJsonFromFile.
        /// </summary>
        public string jsonContent = "/01Wolf.json";
        public string jsonAnimation = "/01WolfAnimator.json";
	// Use this for initialization
	void Start ()
    {
        PlaySound();
        CreatContentButton();
        if (isPlay)
        {
            CreatAnimatorButton();
            if (textObj.activeSelf)
            {
                textObj.SetActive(false);
            }
        }
        else
        {
            if (!textObj.activeSelf)
            {
                textObj.SetActive(true);
            }
        }
	}
    private void CreatContentButton()
    {
        string tmp = LoadJsonFromFile(jsonContent);
        // A missing or empty file gives null, and no buttons are built.
        if (tmp == null)
            return;
        data = JsonMapper.ToObject(tmp);
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count;i++ )
            {
                GameObject tp = GameObject.Instantiate(btnObj);
                tp.name = "btn" + i;
                // The index ties the button to entry i, which onClick and onClickAnimtor read
                // back.
                tp.GetComponent<id>().index = i; 
                tp.transform.SetParent(btnParent.transform); 
                tp.transform.localScale = Vector3.one;
                Button tmpbutton = tp.GetComponent<Button>();
                tmpbutton.onClick.AddListener(delegate() {
                    onClick(tp);
                }); 
                tp.transform.Find("Text").GetComponent<Text>().text = data[i]["ButName"].ToString();
            }
            // 每行50格子，间隔30
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0,data.Count * 50 + (data.Count - 1) * 30);
        }
    }
    //生成动作
    private void CreatAnimatorButton()
    {
        string tmp = LoadJsonFromFile(jsonAnimation);
        if (tmp == null)
            return;
        animatorData = JsonMapper.ToObject(tmp);
        if (animatorData.IsArray)
        {
            for (int i = 0; i < animatorData.Count; i++)
            {
                GameObject tp = GameObject.Instantiate(btnObj);
                tp.name = "btn" + i;
                tp.GetComponent<id>().index = i;
                tp.transform.SetParent(btnAnimatorParent.transform);
                tp.transform.localScale = Vector3.one;
                Button tmpbutton = tp.GetComponent<Button>();
                tmpbutton.onClick.AddListener(delegate()
                {
                    onClickAnimtor(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = animatorData[i]["ButName"].ToString();
            }
            // With five entries the row is 5*110 + 4*30 = 670 wide.
            btnAnimatorParent.GetComponent<RectTransform>().sizeDelta = new Vector2(animatorData.Count * 110 + (animatorData.Count - 1) * 30, 0);
        }
    }
    private void onClick(GameObject obj)
    {
        tp_TopWindows.PlayForward();
        // The window restarts its slide from the beginning on every click.
        tp_TopWindows.ResetToBeginning();
        // The local is also named id, which hides the component type inside this method, so the
        // type is written with global::.
        int id = obj.GetComponent<global::id>().index;
        string content = data[id]["Content"].ToString();
        Debug.Log(content);
        dataText.text = content;
        rect.sizeDelta = new Vector2(0,dataText.preferredHeight);
        m_Scrollbar.value = 1f;
        Debug.Log("click: "+obj.name+"==="+id);
        Debug.Log(data[id]["Content"].ToString());
    }
    private void onClickAnimtor(GameObject obj)
    {
        // Stops a PlayAnimation still waiting from an earlier click, so its delayed idle restart
        // does not cut into the new clip.
        StopCoroutine("PlayAnimation");
        animateID = obj.GetComponent<id>().index; 
        StartCoroutine("PlayAnimation");
    }
    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
    }
    IEnumerator PlayAnimation()
    {
        // The random idle player is paused while the chosen clip runs.
        if (m_Animation.GetComponent<RandIdleAnimaton>() != null)
        {
            m_Animation.GetComponent<RandIdleAnimaton>().StopAnimation();
        }
        string name = animatorData[animateID]["Content"].ToString();   
        m_Animation.CrossFade(name);
        // Waits for the clip's length plus a random 2 to 5 seconds. The clip named in "Content"
        // must exist on m_Animation.
        yield return new WaitForSeconds(m_Animation[name].length + Random.Range(2f,5f));
        if (m_Animation.GetComponent<RandIdleAnimaton>() != null)
        {
            m_Animation.GetComponent<RandIdleAnimaton>().PlayStartAnimation();
        }
    }
    /// <summary>
    /// Turns Model off if it is active and on otherwise.
    /// </summary>
    public void OnModel()
    {
        if (Model.activeSelf)
        {
            Model.SetActive(false);
        }
        else
        {
            Model.SetActive(true);
        }
    }
    /// <summary>
    /// 播放声音，如果有声音则播放
    /// </summary>
    public void  PlaySound()
    {
        if (clip != null)
        {
            // The clip is assigned first and only played if the AudioSource is idle.
            GetComponent<AudioSource>().clip = clip; 
            if (!GetComponent<AudioSource>().isPlaying)
            {
                GetComponent<AudioSource>().Play();
            }
        }
    }
    /// <summary>
    /// 读取指定目录下面json文件并返回json字符串
    /// </summary>
    /// <param name="jsonFileName">Json文件名称</param>
    /// <returns>返回读取的json字符串</returns>
    public string LoadJsonFromFile(string jsonFileName)
    {
        // 判断json文件是否存在
        if (!File.Exists(Application.streamingAssetsPath + "/arjson/" + jsonFileName))
            return null;

        // 读取json文件
        StreamReader streamReader = new StreamReader(Application.streamingAssetsPath + "/arjson/" + jsonFileName);
        if (streamReader == null)
            return null;

        // 获取json字符串
        string jsonString = streamReader.ReadToEnd();
        // Closing releases the file handle before the text is checked and returned.
        streamReader.Close();
        if (jsonString.Length > 0)
        {
            return jsonString;
        }

        // 没有取到数据返回空
        return null;
    }
}

/*
 * Downloads an asset bundle, reads its "info" JSON to create one model per entry, and builds text
 * buttons for whichever model is selected. LoadAssetBundle runs from Start, stores the bundle in
 * m_AssetBundle, and calls ReadJson, which fills mainModels in the same order as the JSON array
 * and the ModelParent slots. GetModelMssage and ModelLost index mainModels by id, so they work
 * only after ReadJson has run and need an id below mainModels.Count. GetModelMssage plays the
 * model's clip and rebuilds ButtonList from the model's content asset. Clicking one of those
 * buttons slides in the top window and shows that button's text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class StartInfoWeiGuan : MonoBehaviour
{
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public TweenPosition tp_TopWindows;

    /// <summary>
    /// Kept in a field because the coroutine yields on it and disposes it once the download has
    /// finished.
    /// </summary>
    private WWW www;
    private bool isDown;
    private AssetBundle m_AssetBundle;
    private JsonData data;
    private JsonData textData;
    private JsonData animatorData;
    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    public Text dataText;
    private Animation m_CurAnimation;
    private Coroutine m_WaitIdle;

    /// <summary>
    /// Index i matches entry i of the info JSON and slot ModelParent[i].
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();
    /// <summary>
    /// Holds the buttons built for the current model; GetModelMssage destroys and clears them
    /// before building new ones.
    /// </summary>
    public List<GameObject> ButtonList = new List<GameObject>();
    public AudioSource m_Audio;
    public AudioClip m_ShoutClip;
    public GameObject Model;
    public Transform arParentTrans;
    /// <summary>
    /// One slot per model, so the info JSON can place at most 10 entries; a higher index throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];

    private void OnEnable()
    {
        // Subscribed here and removed in both OnDisable and OnDestroy; removing a handler that is
        // not attached leaves a C# event unchanged.
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }
    private void OnDisable()
    {
        UnsubscribeEvent();
    }
    private void OnDestroy()
    {
        UnsubscribeEvent();
    }
    /// <summary>
    /// 取消事件订阅
    /// </summary>
    private void UnsubscribeEvent()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    void Start()
    {
        // Started by name, so StopCoroutine("LoadAssetBundle") could stop it.
        StartCoroutine("LoadAssetBundle");
    }
    IEnumerator LoadAssetBundle()
    {
        string url = "http://assets.example:8080/u3dtest/ABs/weiguan.assetbundle";
        // Start a download of the given URL  
        www = WWW.LoadFromCacheOrDownload(url, 0);
        isDown = true;
        yield return www;
        // On error the message is only logged, so data stays unset and no models or buttons are
        // created.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            isDown = false;
            m_AssetBundle = www.assetBundle;
            // The "info" asset is loaded as a text asset, and ToString gives its JSON text.
            var json = m_AssetBundle.LoadAsset("info");
            string Jsoninfo = json.ToString();
            Debug.Log(Jsoninfo);
            data = JsonMapper.ToObject(Jsoninfo);
            ReadJson();
        }
        // Disposing the request does not drop the bundle, which stays in m_AssetBundle for later
        // LoadAsset calls.
        www.Dispose();
    }
    /// <summary>
    /// Resets the AR parent, moves model id under it at the parent's origin, and puts the root and
    /// every descendant on the "model" layer. GetComponentsInChildren includes the root itself.
    /// </summary>
    public void ModelLost(int id)
    {
        arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
        arParentTrans.localScale = Vector3.one;
        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        foreach (Transform tran in mainModels[id].transform.GetComponentsInChildren<Transform>())
        {
            tran.gameObject.layer = LayerMask.NameToLayer("model");
        }
    }
    /// <summary>
    /// Expects an array of objects with "name", "contentjson" and "audio" keys. Any other JSON
    /// shape creates nothing.
    /// </summary>
    void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                Debug.Log(data[i]["name"].ToString());

                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;

                GameObject go = Instantiate(obj);

                // Setting parent keeps the world position, so the next line snaps the model onto
                // its slot.
                go.transform.parent = ModelParent[i];
                go.transform.localPosition = Vector3.zero;
                go.AddComponent<SeftInfo>();
                go.GetComponent<SeftInfo>().m_AnimalConent = data[i]["contentjson"].ToString();
                go.GetComponent<SeftInfo>().m_AnimalClip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                mainModels.Add(go);
            }
        }
    }
    private void On_SimpleTap(Gesture gesture)
    {

    }
    /// <summary>
    /// Any model not under its own slot, such as one moved by ModelLost, goes back to that slot at
    /// scale 0.2 on the Default layer. The selected model's second child becomes Model for OnModel,
    /// so each model needs at least two children.
    /// </summary>
    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                foreach (Transform tran in mainModels[i].transform.GetComponentsInChildren<Transform>())
                {
                    tran.gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }
        }
        SeftInfo sf = mainModels[id].GetComponent<SeftInfo>();
        Model = mainModels[id].transform.GetChild(1).gameObject;
        m_Audio.clip = sf.m_AnimalClip;
        // If a clip is already playing, Stop followed by Play restarts the new clip from the
        // beginning.
        if (!m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
        else
        {
            m_Audio.Stop();
            m_Audio.Play();
        }
        if (ButtonList.Count > 0)
        {
            foreach (GameObject go in ButtonList)
            {
                Destroy(go);
            }
            ButtonList.Clear();
            // Runs after the old buttons are destroyed so that assets no longer referenced can be
            // freed.
            Resources.UnloadUnusedAssets();
        }
        // m_AnimalConent holds an asset name read from "contentjson". The text of that asset is
        // parsed as the button list.
        var obj = m_AssetBundle.LoadAsset(sf.m_AnimalConent);
        string tmp = obj.ToString();
        CreatContentButton(tmp);
    }
    private void CreatContentButton(string tmp)
    {
        // Expects an array of objects with "ButName" (the label) and "Content" (the text to show).
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tp = Instantiate(btnObj);
                tp.name = "btn" + i;
                tp.transform.SetParent(btnParent.transform);
                tp.transform.localScale = Vector3.one;
                Button tmpbutton = tp.GetComponent<Button>();
                // Each delegate captures its own tp, so every button passes itself to onClick.
                tmpbutton.onClick.AddListener(delegate ()
                {
                    onClick(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            // 每行50格子，间隔30
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }
    }
    private void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        // ResetToBeginning after PlayForward makes the window slide in from its start position on
        // every click.
        tp_TopWindows.PlayForward();
        tp_TopWindows.ResetToBeginning();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The content rect gets the text's preferred height so the scroll view fits the new text.
        // Setting the scrollbar to 1 moves it back to that end.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }
    //生成动作
    private void CreatAnimatorButton(string tmp)
    {
        animatorData = JsonMapper.ToObject(tmp);
        if (animatorData.IsArray)
        {
            for (int i = 0; i < animatorData.Count; i++)
            {
                GameObject tp = Instantiate(btnObj);
                tp.name = "btn" + i;
                tp.transform.SetParent(btnAnimatorParent.transform);
                tp.transform.localScale = Vector3.one;
                Button tmpbutton = tp.GetComponent<Button>();
                tmpbutton.onClick.AddListener(delegate ()
                {
                    onClickAnimtor(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = animatorData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = animatorData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            btnAnimatorParent.GetComponent<RectTransform>().sizeDelta = new Vector2(animatorData.Count * 110 + (animatorData.Count - 1) * 30, 0);
        }
    }
    private void onClickAnimtor(GameObject obj)
    {
        // Cancels the pending return to idle from an earlier click, so only the newest clip gets
        // one.
        if (m_WaitIdle != null)
        {
            StopCoroutine(m_WaitIdle);
        }
        string tmp = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        m_CurAnimation.CrossFade(tmp);
        m_WaitIdle = StartCoroutine(WT());
    }
    IEnumerator WT()
    {
        // Waits a random 2 to 4 seconds and then blends back to the "idle" clip.
        yield return new WaitForSeconds(Random.Range(2f, 4f));
        m_CurAnimation.CrossFade("idle");
    }
    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
    }
    public void OnModel()
    {
        if (Model != null)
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
    }
    /// <summary>
    /// 播放声音
    /// </summary>
    public void PlaySound()
    {
        // Plays only when a clip is set and nothing is playing. A clip that is already playing is
        // not restarted.
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }
    /// <summary>
    /// 返回主菜单
    /// </summary>
    public void BackMain()
    {
        SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
        {
            // Unload(false) frees the bundle but keeps assets already loaded from it.
            m_AssetBundle.Unload(false);
        }
    }
}

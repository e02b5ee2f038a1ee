/*
 * Loads an AssetBundle from urlstring and builds one model per entry of its "info" JSON under the
 * matching ModelParent slot. Each model gets a SeftInfo with its narration and content data. Every
 * entry except the one named 4jushi also gets a SeftRotation on the model's first child, turning
 * in the entry's direction. Tapping an object that carries SeftRotation starts its turn.
 * GetModelMssage(id) returns displaced models to their slots, plays the chosen narration, and
 * rebuilds its content buttons, whose text opens in a sliding top window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// 这个开始运行的主程序
/// </summary>
public class StartInfoSea1 : MonoBehaviour {
    /// <summary>
    /// 操控ScrollView
    /// </summary>
    public Scrollbar m_Scrollbar;
    public RectTransform rect;

    public TweenPosition tp_TopWindows;


    private WWW www;
    private bool isDown;
    private AssetBundle m_AssetBundle;
    private JsonData data;
    private JsonData textData;
    private JsonData animatorData;
    /// <summary>
    /// 模型播放动画按钮生成父物体
    /// </summary>
    public GameObject btnAnimatorParent;
    /// <summary>
    /// 模型播放动画按钮按钮生成子物体
    /// </summary>
    public GameObject btnObj;
    /// <summary>
    /// 模型介绍信息生成条目按钮父物体
    /// </summary>
    public GameObject btnParent;
    /// <summary>
    /// 模型介绍信息条目显示Text控件
    /// </summary>
    public Text dataText;
    /// <summary>
    /// 这个AR场景导入的模型集合
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();

    /// <summary>
    /// 这个模型身上Animation
    /// </summary>
    private Animation m_CurAnimation;
    /// <summary>
    /// 这个模型身上所附带播放语音的AudioClip
    /// </summary>
    public AudioSource m_Audio;
    /// <summary>
    /// 点击这个模型叫声的AudioClip
    /// </summary>
    public AudioClip m_ShoutClip;
    /// <summary>
    /// 模型的父物体
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    /// <summary>
    /// 这个模型自带的模式Gameobject
    /// </summary>
    public GameObject Model;
    /// <summary>
    /// 拼接AB包Url
    /// </summary>
    public string urlstring;
    /// <summary>
    /// 丢失目标模型父级目标父节点
    /// </summary>
    public Transform arParentTrans;
    /// <summary>
    /// 按钮集合，以便例外方法清除
    /// </summary>
    public List<GameObject> ButtonList = new List<GameObject>();
    // Use this for initialization
    void OnEnable()
    {
        // The tap handler is added on enable and removed on both disable and destroy. The second
        // removal has no effect.
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }
    // Unsubscribe from events 
    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    void Start () {
        StartCoroutine("LoadAssetBundle");
	}

    IEnumerator LoadAssetBundle()
    {
        string url = urlstring;
        // Version 0 lets a cached copy of the bundle at this URL be reused without downloading
        // again.
        www = WWW.LoadFromCacheOrDownload(url, 0);
        isDown = true;
        yield return www;
        // A failed download is only logged, so no models exist and m_AssetBundle remains unset.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            isDown = false;
            m_AssetBundle = www.assetBundle;

            // "info" is read as text and parsed as a JSON array whose entries hold name,
            // contentjson, audio and, for turning models, direction.
            Object info = m_AssetBundle.LoadAsset("info");
            string tmp = info.ToString();
            Debug.Log(tmp);
            data = JsonMapper.ToObject(tmp);
            ReadJson();
        }
        www.Dispose();
    }

    /// <summary>
    /// 动物模型条目生成方法
    /// </summary>
    private void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                Debug.Log(data[i]["name"].ToString());
                GameObject model =  m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject modelObj = Instantiate(model);
                // The position in the JSON array picks the parent slot and the index in
                // mainModels.
                modelObj.transform.parent = ModelParent[i];
                modelObj.transform.localPosition = Vector3.zero;
                modelObj.AddComponent<SeftInfo>();
                // The model named 4jushi gets no SeftRotation, so tapping it never starts a turn.
                if(data[i]["name"].ToString() != "4jushi"){
                    // The SeftRotation sits on child 0, whose parent is the model root; that
                    // root's AudioSource, if any, is what a finished turn stops.
                    modelObj.transform.GetChild(0).gameObject.AddComponent<SeftRotation>();
                    modelObj.transform.GetChild(0).GetComponent<SeftRotation>().direction = data[i]["direction"].ToString();
                }
                // Sea entries read contentjson, audio and (for turning models) direction. They have no
                // animaljson or shout fields.
                modelObj.GetComponent<SeftInfo>().m_AnimalConent = data[i]["contentjson"].ToString();
                modelObj.GetComponent<SeftInfo>().m_AnimalClip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                mainModels.Add(modelObj);
            }
        }
    }

    /// <summary>
    /// 丢失目标执行的方法
    /// </summary>
    /// <param name="id">需要的模型的人喂索引</param>
    public void ModelLost(int id){
        arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
        arParentTrans.localScale = Vector3.one;
        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        // Inactive descendants are not returned here, so they keep their previous layer.
        foreach (var v in mainModels[id].transform.GetComponentsInChildren<Transform>())
        {
            v.gameObject.layer = LayerMask.NameToLayer("model");
        }
    }

    /// <summary>
    ///  手点击模型叫的事件
    /// </summary>
    /// <param name="gesture">点击响应的模型</param>
    void On_SimpleTap(Gesture gesture)
    {
        // A turn starts only when the tapped object itself carries SeftRotation, which for these
        // models is child 0, not the root.
        if(gesture.pickedObject != null && gesture.pickedObject.GetComponent<SeftRotation>() != null){
            gesture.pickedObject.GetComponent<SeftRotation>().OnRotStart();
        }
    }
    /// <summary>
    ///  这个函数主要是当ModelInfo界面中每个动物条目按钮的动态生成按钮的响应事件
    /// </summary>
    /// <param name="id">模型的索引</param>
    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            // A model moved away, for example by ModelLost, goes back to its own slot at zero
            // position and rotation, scale 0.2, on the Default layer.
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.2f,0.2f,0.2f);
                foreach (var v in mainModels[i].transform.GetComponentsInChildren<Transform>())
                {
                    v.gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }
        }
      
        SeftInfo animalSelf = mainModels[id].GetComponent<SeftInfo>();
        Model = mainModels[id].transform.GetChild(1).gameObject;
        m_Audio.clip = animalSelf.m_AnimalClip;
        if (!m_Audio.isPlaying)
        {
            m_Audio.Play();
        } else {
            m_Audio.Stop();
            m_Audio.Play();
        }

        // Destroys every button left from the previous selection before the new content buttons
        // are built.
        if(ButtonList.Count > 0){
            foreach (var v in ButtonList)
            {
                Destroy(v);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }

        // Only content buttons are built here, from the text asset named by the entry's
        // contentjson.
        Object contentObject = m_AssetBundle.LoadAsset(animalSelf.m_AnimalConent);
        string contentJson = contentObject.ToString();
        CreatContentButton(contentJson);
    }
    /// <summary>
    /// 创建简介内容
    /// </summary>
    /// <param name="tmp"></param>
    private void CreatContentButton(string tmp)
    {
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                // Each iteration declares its own button variable, so every click handler refers
                // to the button it was attached to.
                GameObject tp = Instantiate(btnObj);
                tp.name = "btn" + i;
                tp.transform.SetParent(btnParent.transform);
                tp.transform.localScale = Vector3.one;
                Button tempButton = tp.GetComponent<Button>();
                tempButton.onClick.AddListener(delegate () {
                    onClick(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                // The AnimationClipName field holds the text that onClick shows.
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            // The height allows 50 per button and 30 per gap: 4 entries give 200 + 90 = 290.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count-1)*30);
        }
    }

    /// <summary>
    /// 点击生成简介按钮上的响应
    /// </summary>
    /// <param name="obj"> 简介按钮 </param>
    private void onClick(GameObject obj){
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        tp_TopWindows.PlayForward();
        tp_TopWindows.ResetToBeginning();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The content height follows the text's preferred height, and value 1 puts the scroll view
        // back at the top.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }

    /// <summary>
    /// 生成动画按钮
    /// </summary>
    /// <param name="tmp">路径</param>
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
                Button tempButton = tp.GetComponent<Button>();
                tempButton.onClick.AddListener(delegate ()
                {
                    onClickAnimtor(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = animatorData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = animatorData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            // The width allows 110 per button and 30 per gap: 2 clips give 220 + 30 = 250.
            btnAnimatorParent.GetComponent<RectTransform>().sizeDelta = new Vector2((animatorData.Count * 110 + (animatorData.Count - 1) * 30), 0);
        }
    }

    /// <summary>
    /// 生成的动画按钮点击响应事件
    /// </summary>
    /// <param name="obj"> 点击的动画按钮 </param>
    private void onClickAnimtor(GameObject obj){
        StopCoroutine(WT());
        var tmp = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        m_CurAnimation.CrossFade(tmp);
        //动画结束等待
        StartCoroutine(WT());
    }

    private IEnumerator WT(){
        yield return new WaitForSeconds(Random.Range(2f,4f));
        // Cross-fades back to a clip named idle after 2 to 4 seconds.
        m_CurAnimation.CrossFade("idle");
    }
    /// <summary>
    /// 开启模型隐藏的UI界面
    /// </summary>
    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
    }

    /// <summary>
    /// 打开XR模式
    /// </summary>
    public void OnModel()
    { 
        // Does nothing until GetModelMssage has set Model to child 1 of a chosen model.
        if(Model != null){
            if(Model.activeSelf){
                Model.SetActive(false);
            } else {
                Model.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 播放这个模型的声音
    /// </summary>
    public void PlaySound()
    {
        // Only starts a set clip that is not already playing; it never restarts playback that is
        // running.
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }

    /// <summary>
    /// 返回按钮上的响应
    /// </summary>
    public void BackMain()
    {
        StaticVaule.isPlay = false;
        // Clears StaticVaule.isPlay and requests the Load scene. The bundle is unloaded with
        // false, which leaves objects already loaded from it in place.
        SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
            m_AssetBundle.Unload(false);
    }
}

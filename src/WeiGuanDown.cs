/*
 * Loads a model bundle from local storage while the AR camera is paused. It then builds one model
 * per entry of the bundle's "info" JSON array, half a second apart, under matching slot
 * transforms, filling a progress bar as it goes, and restarts the back camera when done. A tap
 * plays a model's fly animation, its shot sound and a randomly picked sky effect with its clip,
 * and Update fades the model back to idle near the animation's end. GetModelMssage returns every
 * model to its slot, plays the chosen model's narration and rebuilds the content buttons from that
 * model's text, whose clicks show text in a tweened panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using uTools;
using UnityEngine.UI;
using UnityEngine.Events;

public class WeiGuanDown : MonoBehaviour
{
    /// <summary>
    /// Paired by index with skyClips; a tap picks an index from 0 to 3 in both, so each needs at
    /// least four entries.
    /// </summary>
    public GameObject[] skyObjs;
    public AudioClip[] skyClips;


    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;
    private WWW www;
    /// <summary>
    /// True only while the bundle file is loading, so Update shows the load percentage.
    /// </summary>
    private bool isDown = false;
    private AssetBundle m_AssetBundle;

    /// <summary>
    /// Filled in the order of the info array, so index i here matches ModelParent[i] and the id
    /// passed to ModelLost and GetModelMssage.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();
    /// <summary>
    /// Parsed info array; each entry is read for name, contentjson, audio and shotaudio.
    /// </summary>
    private JsonData data;
    private JsonData textData;
    private JsonData animatorData;
    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    public Text dataText;
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public TweenPosition tp_TopWindows;

    /// <summary>
    /// Buttons made by CreatContentButton, destroyed and cleared before the next set is built.
    /// </summary>
    public List<GameObject> ButtonList = new List<GameObject>();

    private Animation m_CurAnimation;
    public AudioSource m_Audio;
    public AudioClip shotClip;

    /// <summary>
    /// Slot for each model, indexed like the info array, so the info array may have at most as many
    /// entries as this array.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    public Transform arParentTrans;
    public  string fileName;
    public AudioSource m_ShotAudio;
    /// <summary>
    /// Index of the next info entry WaitAndPrint builds; after the last one it equals data.Count.
    /// </summary>
    private int instanceID=0;
    private AssetBundleCreateRequest bundleLoadRequest;
    /// <summary>
    /// Set by a tap that starts a fly animation and cleared when Update or GetModelMssage returns
    /// models to idle.
    /// </summary>
    private bool isFly =false;
    /// <summary>
    /// Removed again in both OnDisable and OnDestroy, so the handler does not stay attached to
    /// EasyTouch's static event.
    /// </summary>
    private void OnEnable()
    {
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }

    void OnDisable() { UnsubscribeEvent(); }
    void OnDestroy() { UnsubscribeEvent(); }


    void UnsubscribeEvent()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }


    void Start()
    {
        // The camera is initialised again on the back camera once loading ends, whether the bundle
        // loaded or not.
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
        StartCoroutine("LoadAssetBundle");
    }

    IEnumerator LoadAssetBundle()
    {
        // isDown is set right after the request is made so Update can poll this request's
        // progress.
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));       //加载本地AssetBundle包
        isDown = true;
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;//获取载入文件assetbundle
        // On a missing or unreadable bundle the camera comes back, the loading panel hides and no
        // models are built.
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }

        // The bundle's "info" text asset is turned to a string and parsed as the JSON listing
        // every model.
        Object rawdata = m_AssetBundle.LoadAsset("info");//载入内部文件名称为info的json并返回
        string intro = rawdata.ToString(); //保存字符串
        data = JsonMapper.ToObject(intro); //将json转换为对象
        progressLabels.text = "数据分解中:";
        // Only an array starts building; any other JSON leaves the camera stopped and the loading
        // panel shown.
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }
        isDown = false;
    }


    /// <summary>
    /// Builds one model per run and starts a fresh run of itself until every info entry is built,
    /// so models appear one every half second.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.name = data[instanceID]["name"].ToString();
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.AddComponent<WgInfo>();
        tempobj.GetComponent<WgInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // A name of length 0 or 1 counts as no clip, so that entry keeps a null clip.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<WgInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotaudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<WgInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotaudio"].ToString()) as AudioClip;
        }
        // Every model except the one named 11zhiliao records the local pose of its first child's
        // first child, which GetModelMssage restores later.
        if (data[instanceID]["name"].ToString() != "11zhiliao")
        {
            tempobj.AddComponent<PosRot>();
            tempobj.GetComponent<PosRot>().m_pos =  tempobj.transform.GetChild(0).GetChild(0).localPosition;
            tempobj.GetComponent<PosRot>().m_rot = tempobj.transform.GetChild(0).GetChild(0).localRotation;
        }


        // contentjson names a second asset whose text, kept in textstr, is later parsed into the
        // content buttons.
        Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<WgInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();

        tempobj.AddComponent<AudioSource>();


        mainModels.Add(tempobj);
        instanceID += 1;

        Debug.Log("总共:" + data.Count + "--第"+instanceID+"-");
        // With 4 entries, after the second model instanceID is 2 and the fill is 2 * 0.25 = 0.5;
        // the last model makes it 1.
        loadingImage.fillAmount = instanceID*(1f/ data.Count);

        // When every entry is built, Unload(false) frees the bundle while keeping the instantiated
        // models and the assets already loaded from it.
        if (instanceID== data.Count)
        {
            StopCoroutine("WaitAndPrint");
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            if (Loading.activeSelf)
                Loading.SetActive(false);
            m_AssetBundle.Unload(false);
        }
        else
        {
            // The next run builds the entry at the new instanceID.
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }



    /// <summary>
    /// Builds every model in one pass with the same per-entry steps as WaitAndPrint, except that no
    /// textstr component is added.
    /// </summary>
    private void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject tempobj = Instantiate(obj);
                tempobj.name = data[i]["name"].ToString();
                tempobj.transform.parent = ModelParent[i];
                tempobj.transform.localPosition = Vector3.zero;
                tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                tempobj.AddComponent<WgInfo>();
                tempobj.GetComponent<WgInfo>().m_Content = data[i]["contentjson"].ToString();
                if (data[i]["audio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<WgInfo>().m_Clip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                }
                if (data[i]["shotaudio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<WgInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[i]["shotaudio"].ToString()) as AudioClip;
                }
                if (data[i]["name"].ToString() != "11zhiliao")
                {
                    tempobj.AddComponent<PosRot>();
                    tempobj.GetComponent<PosRot>().m_pos =  tempobj.transform.GetChild(0).GetChild(0).localPosition;
                    tempobj.GetComponent<PosRot>().m_rot = tempobj.transform.GetChild(0).GetChild(0).localRotation;
                }

                tempobj.AddComponent<AudioSource>();

                mainModels.Add(tempobj);
            }
        }
    }

    /// <summary>
    /// 当模型追踪丢失后切换到父节点
    /// </summary>
    public void ModelLost(int id)
    {
        // The parent's rotation and scale are reset so the model shows at the parent's position
        // with unit scale; it stays there until GetModelMssage moves it back.
        if (arParentTrans != null)
        {
            arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
            arParentTrans.localScale = Vector3.one;
        }
        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        mainModels[id].transform.localScale = Vector3.one;
        mainModels[id].transform.localRotation = Quaternion.Euler(0, 0, 0);

        // Stopping the model's own source and the shared shot source, and hiding every sky effect,
        // clears what the last tap started.
        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if(mainModels[id].GetComponent<AudioSource>().isPlaying)
            mainModels[id].GetComponent<AudioSource>().Stop();
        }
        if (m_ShotAudio != null)
        {
            if (m_ShotAudio.isPlaying)
            {
                m_ShotAudio.Stop();
            }
        }

        foreach (GameObject t in skyObjs)
        {
            if (t != null && t.activeSelf)
                t.SetActive(false);
        }
    }
    void Update()
    {
        if (isDown)
        {
            // Shows progress as a percentage, e.g. a progress of 0.5 gives 50.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
        }
        if (isFly)
        {
            // Each model is checked through its first child's Animation, so every model needs one
            // while isFly is set.
            for (int i = 0; i < mainModels.Count; i++)
            {
                if (mainModels[i].transform.GetChild(0).GetComponent<Animation>().isPlaying)
                {
                    // Within the last second of "Take 001" the inner animation fades to idle; for
                    // a 5 second clip that happens once time reaches 4. Clearing isFly then ends
                    // the checks for all models.
                    if (mainModels[i].transform.GetChild(0).GetComponent<Animation>()["Take 001"].time>=(mainModels[i].transform.GetChild(0).GetComponent<Animation>()["Take 001"].length-1))
                    {
                        mainModels[i].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Animation>().CrossFade("idle");
                        isFly = false;
                        if (m_ShotAudio.isPlaying)
                        {
                            m_ShotAudio.Stop();
                        }
                    }
                    Debug.Log((int)mainModels[i].transform.GetChild(0).GetComponent<Animation>()["Take 001"].time);
                    Debug.Log("--"+(int)(mainModels[i].transform.GetChild(0).GetComponent<Animation>()["Take 001"].length-1));
                }
            }
        }
    }
    private void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            // The tapped object must have at least one child, since its first child is read before
            // any check.
            if (gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>() != null)
            {
                // The model named 11zhiliao never flies; others play the outer animation and fade
                // the inner one to fly, and isFly makes Update watch for the end.
                if (gesture.pickedObject.name != "11zhiliao")
                {
                    gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>().Play();
                    gesture.pickedObject.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Animation>().CrossFade("fly");
                    isFly = true;
                }
            }
            // The shot clip plays on the shared source only when loading found a shotaudio asset
            // for this model.
            if (gesture.pickedObject.transform.GetComponent<WgInfo>() != null)
                if(gesture.pickedObject.transform.GetComponent<WgInfo>().m_ShotClip!=null)
            {
                m_ShotAudio.clip = gesture.pickedObject.transform.GetComponent<WgInfo>().m_ShotClip;
                m_ShotAudio.Play();
            }
            // Range with int bounds excludes the upper one, so a is 0, 1, 2 or 3.
            int a= UnityEngine.Random.Range(0, 4);
            Debug.Log(gesture.pickedObject.name +"---"+ a);
            // All sky effects are hidden first, so at most one shows after a tap.
            foreach (var t in skyObjs)
            {
                if (t.activeSelf)
                    t.SetActive(false);
            }

            if (!skyObjs[a].activeSelf)
            {
                skyObjs[a].SetActive(true);
                // The effect moves under the tapped object horizontally but keeps its own height.
                skyObjs[a].transform.position = new Vector3(gesture.pickedObject.transform.position.x, skyObjs[a].transform.position.y, gesture.pickedObject.transform.position.z);
                if(gesture.pickedObject.GetComponent<AudioSource>()!=null)
                {
                    // The sky clip with the same index plays on the tapped model's own source.
                    gesture.pickedObject.GetComponent<AudioSource>().clip = skyClips[a];
                    gesture.pickedObject.GetComponent<AudioSource>().Play();
                }
            }
        }
    }

    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            // Only models moved away, such as by ModelLost, are re-parented and set to scale 0.2
            // in their slot.
            if (mainModels[i].transform.parent!= ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            }
        }
        isFly = false;
        for (int i = 0; i < mainModels.Count; i++)
        {
            Debug.Log("--->"+mainModels[i].transform.name);
            if (mainModels[i].transform.name != "11zhiliao")
            {
                // Restores the pose saved at load time, so a model stopped mid-flight starts from
                // its resting place.
                mainModels[i].transform.GetChild(0).GetChild(0).localPosition = mainModels[i].GetComponent<PosRot>().m_pos;
                mainModels[i].transform.GetChild(0).GetChild(0).localRotation = mainModels[i].GetComponent<PosRot>().m_rot;
                mainModels[i].transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Animation>().CrossFade("idle");
            }
        }
        if (m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
        foreach (var t in skyObjs)
        {
            if (t.activeSelf)
                t.SetActive(false);
        }
        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if (mainModels[id].GetComponent<AudioSource>().isPlaying)
                mainModels[id].GetComponent<AudioSource>().Stop();
        }
        WgInfo wgInfo = mainModels[id].GetComponent<WgInfo>();
        // If the source is already playing, Stop then Play restarts it with the new clip from the
        // start.
        if (wgInfo.m_Clip != null)
        {
            m_Audio.clip = wgInfo.m_Clip;
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
            else
            {
                m_Audio.Stop();
                m_Audio.Play();
            }
        }
        // The shot clip plays once as an overlay on every call, with or without a narration clip.
        m_Audio.PlayOneShot(shotClip);
        // Old buttons are destroyed before new ones are made, then UnloadUnusedAssets frees what
        // they no longer reference.
        if (ButtonList.Count > 0)
        {
            foreach (var btn in ButtonList)
                Destroy(btn);
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }

        CreatContentButton(mainModels[id].GetComponent<textstr>().text);

    }

    /// <summary>
    /// Parses a JSON array whose entries hold ButName and Content into one button each under
    /// btnParent.
    /// </summary>
    void CreatContentButton(string tmp)
    {
        textData = JsonMapper.ToObject(tmp); 
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject btn = Instantiate(btnObj);
                btn.name = "btn"+ i;
                btn.transform.SetParent(btnParent.transform);
                btn.transform.localScale = Vector3.one;
                Button tempBtn = btn.GetComponent<Button>();
                // btn is declared inside the loop, so each listener gets its own button rather
                // than the last one.
                tempBtn.onClick.AddListener(delegate ()
                {
                    this.onClick(btn);
                });
                btn.transform.Find("Text").GetComponent<Text>().text=textData[i]["ButName"].ToString();
                // The Content text is kept on the button and shown by onClick.
                btn.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();

                ButtonList.Add(btn);
            }
            // Height is 50 per button plus 30 per gap; three buttons give 3*50 + 2*30 = 210.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0,textData.Count*50 + (textData.Count-1) * 30);

        }
    }


    /// <summary>
    /// 评论按钮点击函数
    /// </summary>
    /// <param name="obj">点击对象</param>
    private void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        // Resetting before playing forward makes the panel slide in from its start on each click,
        // even if it is already open.
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The scroll content is sized to the text's preferred height so the whole text can be
        // scrolled.
        rect.sizeDelta =new Vector2 (0,dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }

    public void ButtonTopWindowsPlayReverse()
    {

        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }



    public void PlaySound()
    {
        // Replays the current narration only when one was set and it is not already playing, so
        // repeated presses don't restart it.
        if (m_Audio.clip != null)
        {
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
        }
    }

    public void BackMain()
    {
        // Clears the shared play flag before leaving for the Load scene; Unload(true) also
        // destroys objects loaded from the bundle.
        StaticVaule.isPlay = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Load");
        if(m_AssetBundle!=null)
        m_AssetBundle.Unload(true) ;
    }
}

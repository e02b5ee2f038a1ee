/*
 * Builds the AR scene from a saved asset bundle. Start turns the Vuforia camera off,
 * LoadAssetBundle reads the bundle and its JSON info list, and WaitAndPrint adds one listed model
 * every half second under its ModelParent slot, then restarts the camera. After that,
 * GetModelMssage selects a model into ID, plays its audio and builds content buttons from its JSON
 * text, while EasyTouch taps start animations and isFly marks one as running. Update, ModelLost
 * and GetModelMssage share the same reset for a finished or interrupted animation. Every model
 * needs child(0)/child(0) holding a toggled part at child 0 and an animated part at child 1.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using uTools;
using Vuforia;

public class TrafficDown : MonoBehaviour
{
    public GameObject[] skyObjs;
    public AudioClip[] skyClips;

    public Scrollbar m_Scrollbar;
    public RectTransform rect;

    public TweenPosition tp_TopWindows;
    /// <summary>
    /// Models in info order, so an entry's index is also its ModelParent slot and the id passed to
    /// GetModelMssage and ModelLost.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();
    public List<GameObject> ButtonList = new List<GameObject>();

    WWW www;
    private bool isDown; //是否下载


    AssetBundle m_AssetBundle;

    //模型物体文件名
    JsonData data, textData, animatorData;

    #region bule
    /// <summary>
    /// Home slots for the models: entry i of the info list goes under ModelParent[i], so the list
    /// may hold no more entries than this array has slots.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    #endregion
    
    public GameObject btnAnimatorParent, btnObj, btnParent;
    public Text dataText;
    Animation m_CurAnimation;
    public AudioSource m_Audio;
    public AudioClip shotClip;
    public Transform arParentTrans;
    public string fileName;
    public AudioSource m_ShotAudio;

    /// <summary>
    /// Index of the next info entry to load; once loading ends it equals the number of models.
    /// </summary>
    int instanceID=0;


    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;
    private void OnEnable()
    {
        // Subscribed on enable and removed on both disable and destroy; removing a handler that is
        // no longer attached has no effect.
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
    /// 取消事件
    /// </summary>
    void UnsubscribeEvent()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }


    void Start()
    {
        // The camera stays off while the bundle loads. It starts again once every model is placed,
        // or when the bundle cannot be loaded.
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
        // Started by name, the same way WaitAndPrint is started and stopped.
        StartCoroutine("LoadAssetBundle");
    }

    AssetBundleCreateRequest bundleLoadRequest;
    IEnumerator LoadAssetBundle()
    {
        // Same persistentDataPath location that AssetBundleLoad saves its downloads to.
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        // While this is set, Update writes the load progress into progressLabels.
        isDown = true;
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            // On failure the camera is started again and the loading panel hidden, so the AR
            // camera runs without any models.
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }

        // The info asset's text is a JSON array with one object per model, and each object needs
        // name, contentjson, audio and shotAudio keys.
        Object infoAsset = m_AssetBundle.LoadAsset("info");

        string intro = infoAsset.ToString();
        data = JsonMapper.ToObject(intro);
        progressLabels.text = "数据分解中:";
        // Models are built only when the info is an array, because WaitAndPrint reads its entries
        // by index.
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }
        isDown = false;
    }

    IEnumerator WaitAndPrint()
    {
        // The name value is both the prefab loaded from the bundle and the instance's name, which
        // the tap and reset code compare against.
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        //实例化主模型
        var tempobj = Instantiate(obj);
        tempobj.name = data[instanceID]["name"].ToString();
        //放进控制器
        #region 添透明控制器
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // Slot pose at a tenth of full scale; GetModelMssage restores this same pose when a model
        // returns to its slot.
        tempobj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        #endregion
        tempobj.AddComponent<TrafficInfo>();
        tempobj.GetComponent<TrafficInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // Clip names of one character or fewer count as no clip, so an empty string leaves m_Clip
        // null and GetModelMssage then skips the narration.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<TrafficInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotAudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<TrafficInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotAudio"].ToString()) as AudioClip;
        }
        // contentjson names a second text asset. Its contents are kept on textstr, and
        // CreatContentButton later parses them into buttons.
        Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<TrafficInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
        tempobj.AddComponent<AudioSource>();

        mainModels.Add(tempobj);

        instanceID++;

        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
        // The fill is the share of entries done; for example, 3 of 12 loaded gives 0.25.
        loadingImage.fillAmount = instanceID * (1.0f / data.Count);
        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_BACK);
            CameraDevice.Instance.Start();
            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }
            // Unload(false) drops the bundle but keeps the instantiated models and the loaded
            // clips and text.
            m_AssetBundle.Unload(false);
        }
        else
        {
             // Each entry runs in a new coroutine started after a half-second pause, so one model
             // appears every 0.5 s until instanceID reaches the count.
             yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Index of the selected model, set only in GetModelMssage. It starts at 0, so the tap and
    /// reset code use the first model until a selection is made.
    /// </summary>
    private int ID;//主模型编号
    /// <summary>
    /// Moves model id from its slot onto arParentTrans at half scale, after resetting that parent's
    /// rotation and scale, and makes sure its child 0 part is visible.
    /// </summary>
    public void ModelLost(int id)
    {
        if (arParentTrans != null)
        {
            arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
            arParentTrans.localScale = Vector3.one;
        }
        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        mainModels[id].transform.localScale = Vector3.one / 2;
        mainModels[id].transform.localRotation = Quaternion.Euler(0, 0, 0);

        if (!mainModels[id].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
        {
            mainModels[id].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
        }

        // A running animation belongs to the selected model ID, which can differ from id. It is
        // stopped, and its part is put back to a fixed local pose.
        if (isFly)
        {
            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>().Stop();
            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90, 0, 34.563f);
            if (m_ShotAudio && m_ShotAudio.isPlaying)
            {
                m_ShotAudio.Stop();
            }
            // This model's children crossfade to Idle03 instead of stopping.
            if (mainModels[ID].name == "m_11mache")
            {
                Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).transform.GetComponentsInChildren<Animation>();
                if (m_AnimationArray != null)
                {
                    foreach (Animation item in m_AnimationArray)
                    {
                        item.CrossFade("Idle03");
                    }
                }
            }
            else
            {
                Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).transform.GetComponentsInChildren<Animation>();
                if (m_AnimationArray != null)
                {
                    foreach (Animation item in m_AnimationArray)
                    {
                        item.Stop();
                    }
                }
            }
            isFly = false;
        }
        // Stops the shot sound even when no animation was running.
        if (m_ShotAudio != null && m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
    }

    void Update()
    {
        if (isDown)
        {
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
        }
        // A tap sets isFly; this branch then watches the selected model's animated part until its
        // clip nears the end.
        if (isFly && mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>().isPlaying)
        {
            // Ends the run 0.1 s early; for example, a 3 s Take 001 is reset once its time reaches
            // 2.9 s.
            if (mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>()["Take 001"].time >= (mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>()["Take 001"].length - 0.1f))
            {
                mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>().Stop();

                mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
                mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90, 0, 34.563f);
                isFly = false;
                if (m_ShotAudio.isPlaying)
                {
                    m_ShotAudio.Stop();
                }

                if (mainModels[ID].name == "m_11mache")
                {
                    Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).transform.GetComponentsInChildren<Animation>();

                    if (m_AnimationArray != null)
                    {
                        foreach (Animation item in m_AnimationArray)
                        {
                            item.CrossFade("Idle03");
                        }
                    }
                }
                else
                {
                    Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).transform.GetComponentsInChildren<Animation>();

                    if (m_AnimationArray != null)
                    {
                        foreach (Animation item in m_AnimationArray)
                        {
                            item.Stop();
                        }
                    }
                }

            }
           
            
            // Logs the current time and the length minus one, both cut to whole seconds, every
            // frame while the animation plays.
            Debug.Log((int)mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>()["Take 001"].time);
            Debug.Log("--" + (int)(mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>()["Take 001"].length - 1));

        }
    }


    #region Bule
    //触摸弹出界面
    void On_SimpleTap(Gesture gesture)
    {
        // The tapped object's name chooses the action, and taps that hit nothing are ignored.
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            if (gesture.pickedObject.name == "1diaoche")
            {
                // Plays only the first Animation found on the object or its children, and does not
                // set isFly.
                Animation animation = gesture.pickedObject.transform.GetComponentInChildren<Animation>();
                if (animation != null)
                {
                    animation.Play();
                }

            }
            else if (gesture.pickedObject.name == "16motuoche")
            {
                // Toggles the first child. Hiding it stops the shot clip and showing it plays the
                // shot clip, in both cases using the selected model ID's clip rather than the
                // tapped one's.
                if (gesture.pickedObject.transform.GetChild(0).gameObject.activeSelf)
                {
                    gesture.pickedObject.transform.GetChild(0).gameObject.SetActive(false);

                    if (mainModels[ID].GetComponent<TrafficInfo>() != null)
                    {
                        m_ShotAudio.clip = mainModels[ID].GetComponent<TrafficInfo>().m_ShotClip;
                        m_ShotAudio.Stop();
                    }
                }
                else
                {
                    gesture.pickedObject.transform.GetChild(0).gameObject.SetActive(true);
                    if (mainModels[ID].GetComponent<TrafficInfo>() != null)
                    {
                        m_ShotAudio.clip = mainModels[ID].GetComponent<TrafficInfo>().m_ShotClip;
                        m_ShotAudio.Play();
                    }
                }
            }
            else if (gesture.pickedObject.transform.parent.GetComponent<Animation>() != null)
            {
                gesture.pickedObject.transform.parent.GetComponent<Animation>().Play();


                // For 11mache only the first grandchild gallops; other objects play every
                // Animation beneath them.
                if (gesture.pickedObject.transform.GetChild(0).name == "11mache")
                {
                    gesture.pickedObject.transform.GetChild(0).GetChild(0).GetComponent<Animation>().CrossFade("Gallop");
                }
                else
                {
                    Animation[] animationArray = gesture.pickedObject.transform.GetComponentsInChildren<Animation>();
                    if (animationArray != null)
                    {

                        foreach (Animation item in animationArray)
                        {
                            item.Play();
                        }
                    }
                }
                // Marks the run so Update can reset it at the end of its clip.
                isFly = true;
                // Under the expected hierarchy, four parents up is the model root, where
                // WaitAndPrint added TrafficInfo.
                if (gesture.pickedObject.transform.parent.parent.parent.parent.GetComponent<TrafficInfo>() != null)
                {
                    m_ShotAudio.clip = gesture.pickedObject.transform.parent.parent.parent.parent.GetComponent<TrafficInfo>().m_ShotClip;
                    m_ShotAudio.Play();
                }

            }
        }
    }
    #endregion
    /// <summary>
    /// Each call shows or hides the selected model's child 0 part.
    /// </summary>
    public void OnModel()
    {
        if (mainModels[ID] != null)
        {

            if (mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
            {
                mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
            }
        }
    }

    private bool isFly;
    /// <summary>
    /// Selects model id: it returns every model to its slot, resets any running animation of the
    /// previous selection, then plays the new model's audio and rebuilds its content buttons.
    /// </summary>
    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            // Undoes ModelLost for any model that was moved onto arParentTrans.
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            }
        }
        // Must run before ID is replaced below, so the reset reaches the model whose animation was
        // started.
        if (isFly)
        {
            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Animation>().Stop();

            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
            mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90, 0, 34.563f);
            if (m_ShotAudio && m_ShotAudio.isPlaying)
            {
                m_ShotAudio.Stop();
            }
            if (mainModels[ID].name == "m_11mache")
            {
                Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).GetChild(0).transform.GetComponentsInChildren<Animation>();
                if (m_AnimationArray != null)
                {
                    foreach (Animation item in m_AnimationArray)
                    {
                        item.CrossFade("Idle03");
                    }
                }
            }

            else
            {
                Animation[] m_AnimationArray = mainModels[ID].transform.GetChild(0).GetChild(0).GetChild(1).transform.GetComponentsInChildren<Animation>();
                if (m_AnimationArray != null)
                {
                    foreach (Animation item in m_AnimationArray)
                    {
                        item.Stop();
                    }
                }
            }
            isFly = false;
        }
        if (m_ShotAudio != null && m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
        ID = id;

        if (!mainModels[id].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
        {
            mainModels[id].transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
        }
        TrafficInfo temptraffic = mainModels[id].GetComponent<TrafficInfo>();
        // The narration restarts from the beginning whether or not the source was already playing.
        if (temptraffic.m_Clip != null)
        {
            m_Audio.clip = temptraffic.m_Clip;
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
        // PlayOneShot lays the shot clip on top, whether or not there was narration.
        m_Audio.PlayOneShot(shotClip);
        if (ButtonList.Count > 0)
        {
            foreach (GameObject item in ButtonList)
            {
                // Buttons for the previous model are destroyed before the new set is built.
                Destroy(item);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        CreatContentButton(mainModels[id].GetComponent<textstr>().text);
    }
    /// <summary>
    /// 创建内容按钮
    /// </summary>
    void CreatContentButton(string tmp)
    {
        // The content text must be a JSON array of objects with ButName and Content keys; anything
        // else builds no buttons.
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tempobj = Instantiate(btnObj);
                tempobj.name = "btn"+i;
               
                tempobj.transform.SetParent(btnParent.transform);
                tempobj.transform.localScale = Vector3.one;
                #region button点击事件处理
                Button btn = tempobj.GetComponent<Button>();
                btn.onClick.AddListener
                (
                    () =>
                    {
                        // tempobj is declared inside the loop, so each listener holds its own
                        // button.
                        onClick(tempobj);
                    }
                );
                #endregion
                tempobj.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                // The Content text is stored on the button, and onClick shows it in the top
                // window.
                tempobj.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();

                ButtonList.Add(tempobj);
            }
            // Each button takes 50 units plus 30 between neighbours; for example, 4 buttons give
            // 4*50 + 3*30 = 290.
            btnParent.GetComponent<RectTransform>().sizeDelta =new Vector2(0,textData.Count* 50+(textData.Count-1)*30);
        }
    }

    void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        // Resetting first makes the window slide in from its start on every click, even when it is
        // already open.
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The content rect is sized to the text's preferred height, so the whole text can be
        // scrolled.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        // Moves the scrollbar to value 1 for each new text.
        m_Scrollbar.value = 1;
    }

    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }
    /// <summary>
    /// 播放本机音频文件
    /// </summary>
    public void PlaySound()
    {
        // Replays the current clip only when one is set and not already playing.
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }


    public void BackMain()
    {
        // Cleared so that Main's Awake does not play the intro movie again.
        StaticVaule.isPlay = false;
        // The scene switch completes later rather than at once, so the unload below still runs.
        SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
        {
            // Unload(true) also frees the assets loaded from the bundle.
            m_AssetBundle.Unload(true);
        }
       
    }
}

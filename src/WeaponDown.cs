/*
 * Loads an asset bundle from persistent storage while the Vuforia camera is stopped, reads a JSON
 * array from its "info" asset, and builds one model per entry, one every half second, under the
 * matching ModelParent slot, then restarts the camera. Tracking callbacks (GetModelMssage,
 * ModelLost) move models between their slots and arParentTrans, stop any running fly animation,
 * play the model's audio and rebuild the content buttons from the model's stored JSON text.
 * EasyTouch taps either play a parent Animation or spawn BoomObj. ID holds the current model index
 * and isFly marks a fly animation that Update stops near its end.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using uTools;

public class WeaponDown : MonoBehaviour {

    /// <summary>
    /// Filled in load order, so index i matches data[i] and ModelParent[i]; the tracking methods
    /// index it by the id they receive.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>(); //目录

    public GameObject BoomObj;

    public Scrollbar m_Scrollbar;

    public RectTransform rect;

    public TweenPosition tp_TopWindows;

    private WWW www;

    /// <summary>
    /// True only while the bundle file itself is loading; Update shows the load percentage just in
    /// that window.
    /// </summary>
    bool isDown;

    private AssetBundle m_AssetBundle;

    /// <summary>
    /// Parsed from the bundle's "info" asset; each element is read for the keys name, contentjson,
    /// audio and shotAudio.
    /// </summary>
    private JsonData data; //提取json文件存储的数据 主要是文本



    JsonData textData; //模型内容介绍

    JsonData animatorData;

    public GameObject btnAnimatorParent;

    public GameObject btnObj;

    public GameObject btnParent;

    public Text dataText;

    Animation m_CurAnimation;

    public AudioSource m_Audio;

    public AudioClip shotClip;

    public List<GameObject> ButtonList = new List<GameObject>();

    public Transform[] ModelParent = new Transform[10];

    public Transform arParentTrans;

    public string fileName;

    public AudioSource m_ShotAudio;

    /// <summary>
    /// Index of the next entry to instantiate; it advances once per WaitAndPrint run.
    /// </summary>
    int instanceID;

    public GameObject Loading;

    public Image loadingImage;

    public Text progressLabels;

    /// <summary>
    /// Index of the model last passed to GetModelMssage; OnModel, Update and ModelLost use it to
    /// reach the current model's parts.
    /// </summary>
    int ID;

    AssetBundleCreateRequest bundleLoadRequest;

    void OnEnable()
    {
        // Paired with UnsubscribeEvent in OnDisable and OnDestroy, so the tap handler is not
        // called while this object is disabled or gone.
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }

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

    // Use this for initialization
    void Start()
    {
        //停止相机工作
        Vuforia.CameraDevice.Instance.Stop();
        // The camera stays off while models load; it is restarted when all models exist or when
        // the bundle fails to load.
        Vuforia.CameraDevice.Instance.Deinit();
        //释放资源

        StartCoroutine("LoadAssetBundle");
    }

    IEnumerator LoadAssetBundle()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(System.IO.Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;

        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;

        // On failure the camera is brought back and the Loading panel hidden before the coroutine
        // ends.
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }

        // The asset's text is the JSON describing every model in the bundle.
        var intro = m_AssetBundle.LoadAsset("info").ToString();

        data = JsonMapper.ToObject(intro);

        progressLabels.text = "数据分解中:";

        // Only an array starts instantiation; otherwise no models are built.
        if (data.IsArray)
        {        
            StartCoroutine("WaitAndPrint");
        }

        // Cleared while WaitAndPrint keeps running, so the label keeps "数据分解中:" and Update stops
        // overwriting it.
        isDown = false;        
    }

    /// <summary>
    /// Builds one model per call and then restarts itself after 0.5 s instead of looping; it ends
    /// when instanceID reaches data.Count. With 4 entries the four calls take about 1.5 s of
    /// waiting in total.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;

        GameObject tempobj = Instantiate(obj);

        tempobj.name = data[instanceID]["name"].ToString();

        tempobj.transform.parent = ModelParent[instanceID];

        tempobj.transform.localPosition = Vector3.zero;

        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);

        // The same 0.06 scale is restored by GetModelMssage when a model returns to its slot.
        tempobj.transform.localScale = new Vector3(0.06f, 0.06f, 0.06f);
        tempobj.AddComponent<TrafficInfo>();

        tempobj.GetComponent<TrafficInfo>().m_Content = data[instanceID]["contentjson"].ToString();

        // A name of one character or empty counts as no clip.
        if(data[instanceID]["audio"].ToString().Length>1)
            tempobj.GetComponent<TrafficInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;

        if(data[instanceID]["shotAudio"].ToString().Length>1)
            tempobj.GetComponent<TrafficInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotAudio"].ToString()) as AudioClip;

        // contentjson names another asset in the bundle; its text is kept on textstr and later
        // parsed by CreatContentButton.
        UnityEngine.Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<TrafficInfo>().m_Content);

        tempobj.AddComponent<textstr>().text = contentAsset.ToString();

        tempobj.AddComponent<AudioSource>();

        mainModels.Add(tempobj);

        instanceID++;

        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");

        // Fill fraction is built models over total, e.g. the 3rd of 4 gives 0.75.
        loadingImage.fillAmount = (instanceID) * (1.0f / data.Count);

        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");

            //相机工作
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            //启动相机
            Vuforia.CameraDevice.Instance.Start();
            //释放资源，
            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }

            // Unload(false) releases the bundle but keeps the instantiated models and the clips
            // already loaded from it.
            m_AssetBundle.Unload(false);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Moves model id under arParentTrans at one third scale and re-enables its "dx"/"Water" part;
    /// the fly reset uses the current model ID, not id.
    /// </summary>
    public void ModelLost(int id) //目标丢失时
    {
        if (arParentTrans != null)
        {
            arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
            arParentTrans.localScale = Vector3.one;
        }

        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        mainModels[id].transform.localScale = Vector3.one / 3;
        mainModels[id].transform.localRotation = Quaternion.Euler(0, 0, 0);
        // A first child named "dx" or "Water" is the part OnModel toggles; here it is forced back
        // on.
        if (mainModels[id].transform.GetChild(0).name == "dx"  || mainModels[id].transform.GetChild(0).name == "Water")
        {
            if (!mainModels[id].transform.GetChild(0).gameObject.activeSelf)
            {
                mainModels[id].transform.GetChild(0).gameObject.SetActive(true);
            }
        }
        if (isFly)
        {
            mainModels[ID].transform.GetChild(1).GetComponent<Animation>().Stop();
            // This local pose puts the fly part back at its start; Update and GetModelMssage use
            // the same values, so change all three together.
            mainModels[ID].transform.GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
            mainModels[ID].transform.GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90, 0, 34.563f);

            if (m_ShotAudio && m_ShotAudio.isPlaying)
                m_ShotAudio.Stop(); 

            isFly = false;
        }
        if (m_ShotAudio != null && m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
    }



    /// <summary>
    /// Set when a tap plays a parent Animation; cleared when the clip nearly ends or when the
    /// tracked model changes or is lost.
    /// </summary>
    bool isFly = false;

    // Update is called once per frame
    void Update()
    {
        if (isDown)
        {
            // Progress runs 0 to 1 and is shown as a percentage, e.g. 0.37 becomes "37".
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
        }
        if (isFly && mainModels[ID].transform.GetChild(1).GetComponent<Animation>().isPlaying)
        {
            // Stops "Take 001" 0.1 s before its length and resets the part, so it is back in place
            // before the clip reaches its end.
            if (mainModels[ID].transform.GetChild(1).GetComponent<Animation>()["Take 001"].time >= mainModels[ID].transform.GetChild(1).GetComponent<Animation>()["Take 001"].length - 0.1f)
            {
                mainModels[ID].transform.GetChild(1).GetComponent<Animation>().Stop();
                mainModels[ID].transform.GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
                mainModels[ID].transform.GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90, 0, 34.563f);
                isFly = false;
                if (m_ShotAudio.isPlaying)
                    m_ShotAudio.Stop();
            }
        }
    }

    /// <summary>
    /// Picks by the tapped object's parent: with an Animation it plays it and the grandparent's
    /// shot clip, otherwise it spawns BoomObj.
    /// </summary>
    void On_SimpleTap(Gesture gesture) //点击事件
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            if (gesture.pickedObject.transform.parent.GetComponent<Animation>() != null)
            {
                gesture.pickedObject.transform.parent.GetComponent<Animation>().Play();
                isFly = true;

                if (gesture.pickedObject.transform.parent.parent.GetComponent<TrafficInfo>() != null)
                {
                    m_ShotAudio.clip = gesture.pickedObject.transform.parent.parent.GetComponent<TrafficInfo>().m_ShotClip;
                    m_ShotAudio.Play();
                }
            }
            else
            {
                GameObject tempobj = Instantiate(BoomObj);

                // The explosion keeps the tapped x and z but sits at height 0.
                tempobj.transform.position = new Vector3(gesture.pickedObject.transform.position.x, 0f, gesture.pickedObject.transform.position.z);
                if (gesture.pickedObject.transform.GetComponent<TrafficInfo>() != null)
                {
                    // PlayOneShot layers this clip over whatever m_ShotAudio is already playing.
                    m_ShotAudio.PlayOneShot(gesture.pickedObject.transform.GetComponent<TrafficInfo>().m_ShotClip);
                }
            }
        }
    }

    //平放武器
    public void OnModel()
    {
        // Flips the visibility of the current model's "dx"/"Water" child each call.
        if (mainModels[ID] != null)
        {
            if (mainModels[ID].transform.GetChild(0).name == "dx" || mainModels[ID].transform.GetChild(0).name == "Water")
            {
                if (mainModels[ID].transform.GetChild(0).gameObject.activeSelf)
                {
                    mainModels[ID].transform.GetChild(0).gameObject.SetActive(false);
                }
                else
                {
                    mainModels[ID].transform.GetChild(0).gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// 目标跟踪中获取ID
    /// </summary>
    /// <param name="id"></param>
    public void GetModelMssage(int id)
    {
        // Returns every model to its own slot at load-time scale, so a model moved by ModelLost
        // comes back before the new one is shown.
        for (int i = 0; i < mainModels.Count; i++)
        {
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.06f, 0.06f, 0.06f);
            }
        }

        // Stops the fly animation on the old ID before ID is replaced.
        if (isFly)
        {
            mainModels[ID].transform.GetChild(1).GetComponent<Animation>().Stop();
            mainModels[ID].transform.GetChild(1).GetChild(0).localPosition = new Vector3(-0.3072758f, 0, 0.1633253f);
            mainModels[ID].transform.GetChild(1).GetChild(0).localRotation = Quaternion.Euler(-90f, 0, 34.563f);

            if (m_ShotAudio && m_ShotAudio.isPlaying)
                m_ShotAudio.Stop();

            isFly = false;
        }
        if (m_ShotAudio != null && m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
        ID = id;

        if (mainModels[ID].transform.GetChild(0).name == "dx"|| mainModels[ID].transform.GetChild(0).name == "Water")
        {
            if (!mainModels[ID].transform.GetChild(0).gameObject.activeSelf)
            {
                mainModels[ID].transform.GetChild(0).gameObject.SetActive(true);
            }
        }
        

        TrafficInfo info = mainModels[id].GetComponent<TrafficInfo>();

        //音频播放
        if (info.m_Clip != null)
        {
            m_Audio.clip = info.m_Clip;

            // Either way the new clip starts from its beginning.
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
        // shotClip sounds on every call, on top of the model's clip.
        m_Audio.PlayOneShot(shotClip);

        // Old content buttons are destroyed before new ones are made, so only the current model's
        // buttons remain.
        if (ButtonList.Count > 0)
        {
            foreach (GameObject item in ButtonList)
            {
                Destroy(item);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }

        CreatContentButton(mainModels[id].GetComponent<textstr>().text);
    }



    void CreatContentButton(string tmp)
    {
        // The text is expected to be a JSON array whose elements have ButName and Content.
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tempbtn = Instantiate(btnObj);

                tempbtn.name = "btn" + i;

                tempbtn.transform.SetParent(btnParent.transform);

                tempbtn.transform.localScale = Vector3.one;

                Button btn = tempbtn.GetComponent<Button>();
                //为按钮添加事件
                btn.onClick.AddListener(() => onClick(tempbtn));//匿名方法

                 //根据内容创建按钮

                tempbtn.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();

                
                // The Content text is stored on the button and shown by onClick.
                tempbtn.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();

                ButtonList.Add(tempbtn);

            }

            // Height is 50 per button plus 30 between buttons, e.g. 3 buttons give 150 + 60 = 210.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);

        }

    }

    /// <summary>
    /// Shows the button's stored text in the top window, replaying the tween from the start and
    /// sizing rect to the text's preferred height.
    /// </summary>
    void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);

        tp_TopWindows.ResetToBeginning();

        tp_TopWindows.PlayForward();

        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;

        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);

        // Resets the scrollbar to value 1 each time new text is shown.
        m_Scrollbar.value = 1;
    }

    public void ButtonTopWindowsPlayReverse()
    {

        // Reverses the top-window tween and then rewinds it to the beginning.
        tp_TopWindows.PlayReverse();

        tp_TopWindows.ResetToBeginning();
    }

    public void PlaySound()
    {
        // Replays the last clip set by GetModelMssage, only if it is not already playing.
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
        // Clears the shared play flag before returning to the "Load" scene.
        StaticVaule.isPlay = false;

        SceneManager.LoadScene("Load");
        // Unload(true) also destroys the objects loaded from the bundle.
        if (m_AssetBundle != null)
            m_AssetBundle.Unload(true);
    }

}

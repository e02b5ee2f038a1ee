/*
 * Loads a model bundle from the device's persistent data folder and builds one model per entry of
 * its "info" JSON array, placing each under its ModelParent slot. The user can then pick a model
 * to hear its narration and browse text buttons built from that model's content JSON. Start stops
 * the Vuforia camera and LoadAssetBundle reads the list. WaitAndPrint then builds one entry every
 * half second using the shared instanceID, and the camera restarts after the last one. ModelLost
 * moves a model onto arParentTrans, while GetModelMssage returns every moved model to its slot and
 * selects one. The same index links mainModels, ModelParent and the data entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class BuildingDown : MonoBehaviour
{

    /// <summary>
    /// Tap sounds; one is picked at random each time an animated model is tapped.
    /// </summary>
    public AudioClip[] clickClips;
    public Scrollbar m_Scrollbar;

    public RectTransform rect;
    /// <summary>
    /// Slide tween for the text panel; onClick plays it forward from the start and
    /// ButtonTopWindowsPlayReverse plays it back.
    /// </summary>
    public uTools.TweenPosition tp_TopWindows;
    WWW www;
    /// <summary>
    /// True only while the bundle file is being read, so Update shows read progress and nothing
    /// else.
    /// </summary>
    bool isDown;

    AssetBundle m_AssetBundle;
    JsonData data;
    JsonData textData;
    JsonData animatorData;
    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    public Text dataText;
    Animation m_CurAnimation;
    public AudioSource m_Audio;
    public AudioClip shotClip;
    public Transform arParentTrans;
    public string fileName;
    public List<GameObject> mainModels = new List<GameObject>();
    /// <summary>
    /// Slot i receives model i, so the info array may hold no more entries than this array has
    /// slots.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    public List<GameObject> ButtonList = new List<GameObject>();
    /// <summary>
    /// Index of the model last chosen by GetModelMssage; OnModel toggles that model's detail
    /// object.
    /// </summary>
    int modelID;
    /// <summary>
    /// Next info entry for WaitAndPrint to build; it counts up from zero and ends equal to
    /// data.Count.
    /// </summary>
    int instanceID;
    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;
    AssetBundleCreateRequest bundleLoadRequest;

    void OnEnable()
    {
        // The handler is added on enable and removed on both disable and destroy, so it listens
        // only while this component is active.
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

    void Start()
    {
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
        StartCoroutine("LoadAssetBundle");
    }

    void Update() {
        if (isDown)
        {
            // Request progress runs from 0 to 1, so a half-read file shows 50 after the label
            // text.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100f).ToString() + "%";
           
        }
    }
    IEnumerator LoadAssetBundle()
    {
        // The camera is restarted when the last model is built, or when the load fails.
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        // Set before the yield so Update reports progress on every frame while the read is
        // pending.
        isDown = true; 
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;
        if (m_AssetBundle == null){
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }
        // The bundle must hold an asset named "info" whose string form is a JSON array of objects
        // with "name", "contentjson" and "audio" fields.
        Object infoAsset = m_AssetBundle.LoadAsset("info");
        string intro = infoAsset.ToString();
        data = JsonMapper.ToObject(intro);
        progressLabels.text = "数据分解中:";
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }
        // Cleared as soon as the build coroutine starts, so the read-progress label stops; build
        // progress is shown through loadingImage instead.
        isDown = false;
    
    }

    IEnumerator WaitAndPrint()
    {
        // Builds the entry at instanceID: its "name" field names a prefab in the bundle, which is
        // cloned under slot instanceID.
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // Parked models sit at 0.05 scale; GetModelMssage restores this value when returning them,
        // while ModelLost uses 1.
        tempobj.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
        tempobj.AddComponent<PlantInfo>();
        tempobj.GetComponent<PlantInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // An "audio" name of length 0 or 1 counts as no narration and leaves m_Clip null, so
        // GetModelMssage skips playback for this model.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<PlantInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        // The "contentjson" field names a second bundle asset; its string, kept in textstr, is
        // later parsed by CreatContentButton.
        Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<PlantInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
        // This per-model AudioSource is only ever stopped; narration plays through m_Audio.
        tempobj.AddComponent<AudioSource>();
        mainModels.Add(tempobj);
        instanceID++;
        Debug.Log("总共:" + (data.Count ) + "--第" + instanceID + "-");
        // With 4 entries, after the second model instanceID is 2 and the bar fills to 2 × 0.25 =
        // 0.5; the last model fills it to 1.
        loadingImage.fillAmount = instanceID * (1f / data.Count);
        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }
            // Unload(false) frees the bundle but keeps the models and assets already loaded from
            // it, so every entry must be built before this point.
            m_AssetBundle.Unload(false);
        }
        else
        {

            // Each pass waits half a second and then starts a fresh run of this coroutine, so 4
            // entries take about 1.5 s of waiting in all.
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Builds every entry in one pass, with no delay, scale, progress or textstr content, indexing
    /// by the loop counter instead of instanceID.
    /// </summary>
    void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                Debug.Log(data[i]["name"].ToString());
                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject tempobj = Instantiate(obj);
                tempobj.transform.parent = ModelParent[i];
                tempobj.transform.localPosition = Vector3.zero;
                tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                tempobj.AddComponent<PlantInfo>();
                tempobj.GetComponent<PlantInfo>().m_Content = data[i]["contentjson"].ToString();
                if (data[i]["audio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<PlantInfo>().m_Clip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                }
                tempobj.AddComponent<AudioSource>();
                mainModels.Add(tempobj);
            }
        }
    }

    /// <summary>
    /// Moves model id from its slot onto arParentTrans at full size, after first resetting that
    /// parent's rotation and scale.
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
        mainModels[id].transform.localScale = Vector3.one;
        mainModels[id].transform.localRotation = Quaternion.Euler(0, 0, 0);
       
            if (mainModels[id].GetComponent<AudioSource>() != null && mainModels[id].GetComponent<AudioSource>().isPlaying)
            {
            mainModels[id].GetComponent<AudioSource>().Stop();
            }
        // GetComponentsInChildren includes the root and, by default, only active objects, so every
        // active transform in the model moves to the "model" layer; GetModelMssage sets them back
        // to Default.
        foreach (Transform c in mainModels[id].transform.GetComponentsInChildren<Transform>())
        {
            c.gameObject.layer = LayerMask.NameToLayer("model");
        }
    }

    private void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            // The animation is looked up two levels down, on the first child of the tapped
            // object's first child, so tapped objects need that depth of children.
            if (gesture.pickedObject.transform.GetChild(0).GetChild(0).GetComponent<Animation>() != null)
            {
                // Integer Random.Range excludes its upper bound, so with 3 clips the index is 0, 1
                // or 2.
                m_Audio.PlayOneShot(clickClips[Random.Range(0,clickClips.Length)]);
                gesture.pickedObject.transform.GetChild(0).GetChild(0).GetComponent<Animation>().Play();
            }
        }

    }



    public void GetModelMssage(int id)
    {
        // Sends each model that ModelLost moved back to its own slot at 0.05 scale on the Default
        // layer; models already in their slot are left untouched.
        for (int i = 0; i < mainModels.Count; i++)
        {
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
                
                foreach (Transform c in mainModels[i].transform.GetComponentsInChildren<Transform>())
                {
                    c.gameObject.layer = LayerMask.NameToLayer("Default");
                }
                    
            }
        }
        modelID = id;

        // Child 1 of the model's first child is its detail object; selection always shows it, and
        // OnModel can hide it again.
        if (mainModels[modelID] != null)
        {
            if (!mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            }
            
        }
      
        if (mainModels[id].GetComponent<AudioSource>() != null && mainModels[id].GetComponent<AudioSource>().isPlaying)
        {
            mainModels[id].GetComponent<AudioSource>().Stop();
        }
        PlantInfo plantInfo = mainModels[id].GetComponent<PlantInfo>();
        if (plantInfo.m_Clip != null)
        {
            m_Audio.clip = plantInfo.m_Clip;

            // If narration is already playing, it is stopped and then played again with the newly
            // set clip.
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
        // PlayOneShot layers the select sound over the narration without replacing m_Audio.clip.
        m_Audio.PlayOneShot(shotClip);
        // Buttons from the previous selection are destroyed first, so the panel lists only the
        // current model's entries.
        if (ButtonList.Count > 0)
        {
            foreach (GameObject Buttonobj in ButtonList)
            {
                Destroy(Buttonobj);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        CreatContentButton(mainModels[modelID].GetComponent<textstr>().text);
    }

    private void CreatContentButton(string tmp)
    {

        // The content text must be a JSON array of objects with "ButName" for the label and
        // "Content" for the panel text; a non-array produces no buttons.
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tempObj = Instantiate(btnObj);

                tempObj.name = "btn" + i;
                tempObj.transform.SetParent(btnParent.transform);
                tempObj.transform.localScale = Vector3.one;
                Button tempButton = tempObj.GetComponent<Button>();
                // tempObj is declared inside the loop, so each listener captures its own button
                // rather than the last one built.
                tempButton.onClick.AddListener(() =>
                {
                    onClick(tempObj);
                });
                tempObj.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tempObj.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tempObj);

            }
            // Buttons are 50 units tall with 30 between them, so three entries give 3 × 50 + 2 ×
            // 30 = 210.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }
    }

    private void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        // Resetting first makes the panel slide in from its start position even when it is already
        // open.
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The text rect takes the text's preferred height so the scroll area covers the whole
        // entry.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }



    /// <summary>
    /// 关闭侧边栏
    /// </summary>
    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }

    /// <summary>
    /// Replays the current narration only when a clip is set and silent, so repeated presses do not
    /// restart it mid-play.
    /// </summary>
    public void PlaySound()
    {
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }

    /// <summary>
    /// Toggles the detail object of the model last chosen by GetModelMssage; the log line reads
    /// that child before the null check runs.
    /// </summary>
    public void OnModel()
    {
        Debug.Log(mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.name);

        if (mainModels[modelID] != null)
        {
            if (mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                mainModels[modelID].transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            }
        }
        
    }


    public void BackMain()
    {

        StaticVaule.isPlay = false;
        SceneManager.LoadScene("Load");
        // LoadScene takes effect on a later frame, so this unload still runs here; Unload(true)
        // also destroys everything that was loaded from the bundle.
        if (m_AssetBundle != null)
        {
            m_AssetBundle.Unload(true);
        }
       
    }
    

}

/*
 * Loads a bundle of space models from persistent storage and clones one model per entry of its
 * "info" JSON array into the matching ModelParent slot at 0.1 scale. It then drives selection,
 * narration, tap animations and a panel of text buttons for the chosen model. Start turns the
 * Vuforia camera off, and LoadAssetBundle parses the list and hands off to WaitAndPrint.
 * WaitAndPrint builds one entry every half second using the shared instanceID and turns the camera
 * back on after the last. Each model carries a CosmosInfo with its content name and two clips.
 * ModelLost lifts a model onto arParentTrans, and GetModelMssage sends moved models home and
 * selects one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class CosmosDown : MonoBehaviour
{
   public Scrollbar m_Scrollbar;

    public RectTransform rect;
    public uTools.TweenPosition tp_TopWindows;
    WWW www;
    /// <summary>
    /// True only while the bundle file is being read; Update reads it to show the read percentage.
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
    int modelID;
    /// <summary>
    /// Next info entry to build; WaitAndPrint counts it up from zero until it equals data.Count.
    /// </summary>
    int instanceID;
    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;
    AssetBundleCreateRequest bundleLoadRequest;
    void OnEnable()
    {
        // Tap handling is attached on enable and detached on both disable and destroy.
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
        // The camera stays off from here until the bundle fails to load or the last model is
        // built.
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
        StartCoroutine("LoadAssetBundle");
    }

    void Update() {
        if (isDown)
        {
            // Progress runs from 0 to 1, so a half-read file shows 50 after the label text.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100f).ToString() + "%";

        }
    }
    IEnumerator LoadAssetBundle()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        // Set before the yield so the progress label updates on every frame while the read is
        // pending.
        isDown = true; 
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;
        // On failure no model follows, so the camera starts again and the loading screen closes
        // here.
        if (m_AssetBundle == null){
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }
        // The bundle must hold an asset named "info" whose string form is a JSON array of objects
        // with "name", "contentjson", "audio" and "shotaudio" fields.
        Object infoAsset = m_AssetBundle.LoadAsset("info");
        string intro = infoAsset.ToString();
        data = JsonMapper.ToObject(intro);
        progressLabels.text = "数据分解中:";
       
        if (data.IsArray)
        {
           StartCoroutine("WaitAndPrint");
        }
       
        // Cleared once the build coroutine has started, so the read label stops and loadingImage
        // shows build progress instead.
        isDown = false;
    }

    IEnumerator WaitAndPrint ()
    {
        // The entry's "name" field names a prefab in the bundle, which is cloned under slot
        // instanceID.
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        // Parked models sit at 0.1 scale; GetModelMssage restores this value when returning them
        // and ModelLost uses 1.
        tempobj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.AddComponent<CosmosInfo>();
        tempobj.GetComponent<CosmosInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // Clip names of length 0 or 1 count as absent and leave the matching CosmosInfo clip null.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<CosmosInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotaudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<CosmosInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotaudio"].ToString()) as AudioClip;
        }
        // The "contentjson" field names a second bundle asset whose string, kept in textstr,
        // becomes the button list in CreatContentButton.
        Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<CosmosInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
       
        mainModels.Add(tempobj);
        instanceID++;
        Debug.Log("总共:" + (data.Count  )+ "--第" + instanceID + "-");
        // With 5 entries each built model adds 0.2, so after the third the bar is 0.6 full.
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

            // Unload(false) frees the bundle but keeps the models and assets already loaded, so
            // all entries must be built before this runs.
            m_AssetBundle.Unload(false);

        }
        else
        {

            // Each pass waits half a second and starts a new run of this coroutine, so n entries
            // take about (n − 1) × 0.5 s of waiting.
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Builds every entry at once, with no delay, progress or textstr content, indexing by the loop
    /// counter.
    /// </summary>
    void ReadJson()
    {
        if (data.IsArray)
        {
            

            for (int i = 0; i < data.Count; i++)
            {
                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject tempobj = Instantiate(obj);
                tempobj.transform.parent = ModelParent[i];
                tempobj.transform.localPosition = Vector3.zero;
                tempobj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                tempobj.AddComponent<CosmosInfo>();
                tempobj.GetComponent<CosmosInfo>().m_Content = data[i]["contentjson"].ToString();
                if (data[i]["audio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<CosmosInfo>().m_Clip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                }
                if(data[i]["shotaudio"].ToString().Length>1)
                {
                    tempobj.GetComponent<CosmosInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[i]["shotaudio"].ToString()) as AudioClip;
                }
                mainModels.Add(tempobj);
            }
        }
    }

    /// <summary>
    /// Moves model id onto arParentTrans at full size, after resetting that parent's rotation and
    /// scale, and replays its "up" animation.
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
        
        // The model's first child carries the Animation; its particle is hidden, its animation
        // stopped and its rotation reset before "up" is blended in.
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>()!=null)
        {
            if (mainModels[id].transform.GetChild(0).transform.Find("Particle") != null)
            {
                mainModels[id].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(false);
            }
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().Stop();
            mainModels[id].transform.GetChild(0).transform.localRotation = Quaternion.Euler(Vector3.zero);
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("up");
        }
        
        // GetComponentsInChildren skips inactive objects by default, so the particle object is
        // switched on here for the layer loop below to reach it.
        if ( mainModels[id].transform.GetChild(0).transform.Find("Particle")!=null)
        {
            mainModels[id].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(true);
        }
        
        // Every transform reached, the root included, moves to the "model" layer; GetModelMssage
        // sets them back to Default.
        foreach (Transform c in mainModels[id].transform.GetComponentsInChildren<Transform>())
        {
           
			c.gameObject.layer = LayerMask.NameToLayer("model");
        }

        // Once its layer is set, the particle is hidden again until a tap shows it.
        if (mainModels[id].transform.GetChild(0).transform.Find("Particle") != null)
        {
            mainModels[id].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(false);
        }
    }




    private void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            
            // Here the tapped object itself must carry the Animation; tapping it blends in its
            // "path" clip.
            if (gesture.pickedObject.GetComponent<Animation>() != null)
            {
                gesture.pickedObject.GetComponent<Animation>().CrossFade("path");
                // The tapped object's parent is the model root holding CosmosInfo, so that root
                // supplies the tap sound.
                if (gesture.pickedObject.transform.parent.GetComponent<CosmosInfo>()!=null)
                {
                   
                    m_Audio.PlayOneShot(gesture.pickedObject.transform.parent.GetComponent<CosmosInfo>().m_ShotClip);
                }
                // Shows the particle effect with the "path" animation; ModelLost and
                // GetModelMssage hide it again.
                if (gesture.pickedObject.transform.Find("Particle") != null)
                {
                    gesture.pickedObject.transform.Find("Particle").gameObject.SetActive(true);
                }
            }
        }

     }



    public void GetModelMssage(int id)
    {
        // Sends each model that ModelLost moved back to its own slot at 0.1 scale on the Default
        // layer; models already in their slot are skipped.
        for (int i = 0; i < mainModels.Count; i++)
        {
            
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                // The particle is briefly switched on so the inactive-skipping layer loop also
                // resets it, then hidden again below.
                if (mainModels[i].transform.GetChild(0).transform.Find("Particle") != null)
                {
                    mainModels[i].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(true);
                }

                foreach (Transform c in mainModels[i].transform.GetComponentsInChildren<Transform>())
                {
                    
					c.gameObject.layer = LayerMask.NameToLayer("Default");
                }

                if (mainModels[i].transform.GetChild(0).transform.Find("Particle") != null)
                {
                    mainModels[i].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(false);
                }
            }
            
        }
        // The selected model's animation is stopped, its rotation reset and "up" blended in, with
        // the particle hidden first.
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>() != null)
        {
            if (mainModels[id].transform.GetChild(0).transform.Find("Particle") != null)
            {
                mainModels[id].transform.GetChild(0).transform.Find("Particle").gameObject.SetActive(false);
            }
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().Stop();
            mainModels[id].transform.GetChild(0).transform.localRotation = Quaternion.Euler(Vector3.zero);
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("up");
        }
        // Narration comes from the model's CosmosInfo; a null m_Clip skips playback but still
        // plays the select sound below.
        CosmosInfo cosmosInfo = mainModels[id].GetComponent<CosmosInfo>();
        if (cosmosInfo.m_Clip != null)
        { 
            m_Audio.clip = cosmosInfo.m_Clip;

            // If narration is already playing, it is stopped and played again with the newly
            // assigned clip.
            if (!m_Audio.isPlaying) {
                m_Audio.Play();
            }
            else{
                m_Audio.Stop();
                m_Audio.Play();
            }
        }
        // PlayOneShot layers the select sound over the narration without changing m_Audio.clip.
        m_Audio.PlayOneShot(shotClip);
        // Buttons from the previous selection are destroyed first, so the panel lists only this
        // model's entries.
        if (ButtonList.Count>0)
        {  
            foreach (GameObject Buttonobj in ButtonList)
            {
                Destroy(Buttonobj);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        CreatContentButton(mainModels[id].GetComponent<textstr>().text);
    }

    private void CreatContentButton(string tmp)
    {

        // The content text must be a JSON array of objects with "ButName" for the label and
        // "Content" for the panel text; anything else makes no buttons.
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
                // tempObj is a fresh variable on each pass, so each listener opens the text of its
                // own button.
                tempButton.onClick.AddListener(() =>
                {
                    onClick(tempObj);
                });
                tempObj.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tempObj.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tempObj);
                
            }
            // Each button takes 50 units and each gap 30, so four entries give 4 × 50 + 3 × 30 =
            // 290.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0,textData.Count * 50 + (textData.Count - 1)* 30);
		}
    }

    private void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        // Resetting before PlayForward makes the panel slide in from its start even when already
        // open.
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The text rect is sized to the text's preferred height so the scroll area covers the
        // whole entry.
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
	/// Replays the current narration only when a clip is set and not already playing.
	/// </summary>
	public void PlaySound()
	{
        if (m_Audio.clip != null&& !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
	}



    public void BackMain()
    {
        StaticVaule.isPlay = false;
        SceneManager.LoadScene("Load");
        // LoadScene takes effect on a later frame, so this unload still runs; Unload(true) also
        // destroys the assets loaded from the bundle.
        if (m_AssetBundle!=null)
        {
            m_AssetBundle.Unload(true);
        }
    }

}

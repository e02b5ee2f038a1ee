/*
 * Loads a bundle of plant models from the app's storage and builds them one at a time under fixed
 * slots, then runs an AR scene where recognising, losing and tapping a model changes what is shown
 * and heard. Start stops the Vuforia camera, LoadAssetBundle reads the bundle and its "info" JSON
 * list, and WaitAndPrint builds one entry every half second before restarting the camera.
 * GetModelMssage and ModelLost move models between their ModelParent slots and arParentTrans.
 * GetModelMssage also plays narration and rebuilds the content buttons whose clicks fill the text
 * panel.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 植物知识的主程序
/// </summary>
public class PlantDown : MonoBehaviour {

    /// <summary>
    /// Parallel to skyClips: a tap shows skyObjs[i] and plays skyClips[i] with the same random
    /// index i.
    /// </summary>
    public GameObject[] skyObjs;	//跳出来的对象
    public AudioClip[] skyClips;	//跳出来对象的音频
    private WWW www;
    /// <summary>
    /// True only while the bundle file is being read, so Update shows read progress just during
    /// that phase.
    /// </summary>
    private bool isDown = false;

    private AssetBundle m_AssetBundle;  //assetbundle对象

    private JsonData data;       //解析数据

    private JsonData textData;  //解析的数据

    private JsonData animatorData;

    public GameObject btnAnimatorParent;        //动画按钮的父亲

    public GameObject btnObj;       //按钮的克隆体

    public GameObject btnParent;        //按钮克隆体的父亲

    public Text dataText;       //文本数据

    public Scrollbar m_Scrollbar;       //滚动条
    public RectTransform rect;      //文本大小
    //	动画控制
    private Animation m_CurAnimation;
    //	声音控制
    public AudioSource m_Audio;		//音频控制器
    public AudioClip shotClip;		//点击出现模型的声音

    public  Transform arParentTrans;


    public string fileName; 	//assetBundle 名字

    /// <summary>
    /// Filled in JSON order, so mainModels[i] belongs under ModelParent[i] and i is the id passed
    /// to GetModelMssage and ModelLost.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject> ();   //主模型的集合

    public List<GameObject> ButtonList = new List<GameObject> ();    //按钮的集合

    //	资料完成的原始位置
    public Transform[] ModelParent = new Transform[10];
    public uTools.TweenPosition tp_TopWindows;

    void OnEnable ()
    {
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }

    void OnDisable ()
    {
        UnsubscribeEvent ();
    }

    void OnDestroy ()
    {
        UnsubscribeEvent ();
    }

    void UnsubscribeEvent ()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }

    /// <summary>
    /// Index of the next JSON entry WaitAndPrint builds, which is also the count of models built so
    /// far.
    /// </summary>
    int instanceID = 0; //识别物

    public GameObject Loading;  //载入界面

    public Image loadingImage;  //载入图片进度
    public Text progressLabels; //载入进度文字

    AssetBundleCreateRequest bundleLoadRequest; //异步请求

    void Start ()
    {
        // The camera stays off while models load; it restarts either on failure in LoadAssetBundle
        // or after the last model in WaitAndPrint.
        Vuforia.CameraDevice.Instance.Stop ();
        Vuforia.CameraDevice.Instance.Deinit ();

        StartCoroutine ("LoadAssetBundle");
    }

    void Update ()
    {
        if (isDown) {
            // progress runs from 0 to 1, so 0.5 shows as 50%.
            progressLabels.text = "数据加载中:" + bundleLoadRequest.progress * 100 + "%";
        }
    }

    //读取assetbundle
    IEnumerator LoadAssetBundle ()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync (Path.Combine (Application.persistentDataPath, fileName));
        isDown = true;
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;
        // On a missing or unreadable bundle the camera is restarted and the loading screen hidden,
        // so the scene runs with no models.
        if (m_AssetBundle == null) {
            Debug.Log ("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init (Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start ();
            Loading.SetActive (false);
            yield break;
        }
        // The asset named info holds a JSON array whose elements give name, audio and contentjson
        // for one model each.
        Object infoAsset = m_AssetBundle.LoadAsset ("info");
        string intro = infoAsset.ToString ();
        data = JsonMapper.ToObject (intro);

        progressLabels.text = "数据分解中:";
        if (data.IsArray) {
            StartCoroutine ("WaitAndPrint");
        }
        isDown = false;
    }


    /// <summary>
    /// Builds the model for data[instanceID] at the origin of its slot, giving it a PlantInfo, a
    /// textstr holding the text of the asset named by contentjson, and an AudioSource for tap
    /// sounds.
    /// </summary>
    IEnumerator WaitAndPrint ()
    {
        GameObject obj = m_AssetBundle.LoadAsset (data [instanceID] ["name"].ToString ()) as GameObject;

        GameObject tempobj = Instantiate (obj);

        tempobj.transform.parent = ModelParent [instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler (0, 0, 0);

        tempobj.AddComponent<PlantInfo> ();
        tempobj.GetComponent<PlantInfo> ().m_Content = data [instanceID] ["contentjson"].ToString ();

        // An audio name of zero or one character means no narration, so m_Clip stays null and
        // GetModelMssage skips it.
        if (data [instanceID] ["audio"].ToString ().Length > 1) {
            tempobj.GetComponent<PlantInfo> ().m_Clip = m_AssetBundle.LoadAsset (data [instanceID] ["audio"].ToString ()) as AudioClip;
        }
        Object contentAsset = m_AssetBundle.LoadAsset (tempobj.GetComponent<PlantInfo> ().m_Content);
        tempobj.AddComponent<textstr> ().text = contentAsset.ToString ();

        tempobj.AddComponent<AudioSource> ();

        mainModels.Add (tempobj);


        instanceID++;
        Debug.Log ("总共:" + data.Count + "--第" + instanceID + "-");
        // With 4 entries, after the third model 3 × 0.25 gives a fill of 0.75.
        loadingImage.fillAmount = instanceID * (1.0f / data.Count);
        if (instanceID == data.Count) {

            StopCoroutine ("WaitAndPrint");

            //			主程序打开vuforia引擎
            Vuforia.CameraDevice.Instance.Init (Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start ();
            if (Loading.activeSelf)
                Loading.SetActive (false);
            // Unload(false) frees the bundle but keeps the models and clips already loaded from
            // it.
            m_AssetBundle.Unload (false);
        } else {
            yield return new WaitForSeconds (0.5f);
            // Each run builds one model; a fresh coroutine handles the next entry, so the loading
            // screen refreshes between models.
            StartCoroutine ("WaitAndPrint");
        }
    }

    void ReadJson ()
    {

        if (data.IsArray) {

            for (int a = 0; a < data.Count; a++) {
                Debug.Log (data [a] ["name"].ToString ());

                GameObject obj = m_AssetBundle.LoadAsset (data [a] ["name"].ToString ()) as GameObject;

                GameObject tempobj = Instantiate (obj);

                tempobj.transform.parent = ModelParent [a];
                tempobj.transform.localPosition = Vector3.zero;
                tempobj.transform.localRotation = Quaternion.Euler (0, 0, 0);
                tempobj.AddComponent<PlantInfo> ();
                tempobj.GetComponent<PlantInfo> ().m_Content = data [a] ["contentjson"].ToString ();

                if (data [a] ["audio"].ToString ().Length > 1) {
                    tempobj.GetComponent<PlantInfo> ().m_Clip = m_AssetBundle.LoadAsset (data [a] ["audio"].ToString ()) as AudioClip;
                }

                tempobj.AddComponent<AudioSource> ();

                mainModels.Add (tempobj);
            }
        }
    }




    //模型丢失
    public void ModelLost (int id)
    {
        // Moves model id off its slot onto arParentTrans with an identity pose, hides sky objects,
        // stops the model's audio and puts its hierarchy on the model layer; arParentTrans is
        // reset first so those local values give a plain pose.
        if (arParentTrans != null) {
            arParentTrans.localRotation = Quaternion.Euler (Vector3.zero);
            arParentTrans.localScale = Vector3.one;
        }
        mainModels [id].transform.SetParent (arParentTrans);
        mainModels [id].transform.localPosition = Vector3.zero;
        mainModels [id].transform.localScale = Vector3.one;
        mainModels [id].transform.localRotation = Quaternion.Euler (Vector3.zero);

        foreach (GameObject item in skyObjs) {
            if (item != null) {
                if (item.activeSelf == true) {
                    item.SetActive (false);
                }
            }
        }

        if (mainModels [id].GetComponent<AudioSource> () != null) {
            if (mainModels [id].GetComponent<AudioSource> ().isPlaying) {
                mainModels [id].GetComponent<AudioSource> ().Stop ();
            }
        }

        // GetComponentsInChildren includes the root, so the model itself changes layer too;
        // GetModelMssage sets it back to Default.
        foreach (Transform item in mainModels[id].transform.GetComponentsInChildren<Transform>()) {
            item.gameObject.layer = LayerMask.NameToLayer ("model");
        }
    }

    private void On_SimpleTap (Gesture gesture)
    {
        if (gesture.pickedObject != null) {

            Debug.Log (gesture.pickedObject.name);

            // Expects the tapped object to have at least one child, whose Animation is played if
            // present.
            if (gesture.pickedObject.transform.GetChild (0).GetComponent<Animation> () != null) {
                gesture.pickedObject.transform.GetChild (0).GetComponent<Animation> ().Play ();
            }

            // Integer Range excludes the upper bound, so skyIndex is 0 to 3.
            int skyIndex = UnityEngine.Random.Range (0, 4);

            Debug.Log (gesture.pickedObject.name + "---" + skyIndex);

            foreach (GameObject obj in skyObjs) {
                if (obj.activeSelf) {
                    obj.SetActive (false);
                }
            }

            // The loop above leaves every entry inactive, so this branch runs on each tap.
            if (!skyObjs [skyIndex].activeSelf) {
                skyObjs [skyIndex].SetActive (true);
                // Takes x and z from the tapped model but keeps the sky object's own height.
                skyObjs [skyIndex].transform.position = new Vector3 (gesture.pickedObject.transform.position.x, skyObjs [skyIndex].transform.position.y, gesture.pickedObject.transform.position.z);

                if (gesture.pickedObject.GetComponent<AudioSource> () != null) {
                    gesture.pickedObject.GetComponent<AudioSource> ().clip = skyClips [skyIndex];
                    gesture.pickedObject.GetComponent<AudioSource> ().Play ();
                }


            }
        }
    }


    //摄像头识别到，给摄像头那里的ARModel 赋值
    public void GetModelMssage (int id)
    {
        //还原
        for (int a = 0; a < mainModels.Count; a++) {
            // A model not under its own slot, such as one moved by ModelLost, goes back at scale
            // 0.2 on the Default layer.
            if (mainModels [a].transform.parent != ModelParent [a]) {
                mainModels [a].transform.parent = ModelParent [a];
                mainModels [a].transform.localPosition = Vector3.zero;
                mainModels [a].transform.localRotation = Quaternion.Euler (Vector3.zero);
                mainModels [a].transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
                foreach (Transform item in mainModels[a].transform.GetComponentsInChildren<Transform>()) {
                    item.gameObject.layer = LayerMask.NameToLayer ("Default");
                }
            }
        }

        //暂停游戏
        foreach (GameObject item in skyObjs) {
            if (item.activeSelf) {
                item.SetActive (false);
            }
        }

        if (mainModels [id].GetComponent<AudioSource> () != null) {
            if (mainModels [id].GetComponent<AudioSource> ().isPlaying) {
                mainModels [id].GetComponent<AudioSource> ().Stop ();
            }
        }

        // A clip already playing is stopped so narration restarts; PlayOneShot adds the shot sound
        // without replacing the clip.
        PlantInfo plantInfo = mainModels [id].GetComponent<PlantInfo> ();
        if (plantInfo.m_Clip != null) {
            m_Audio.clip = plantInfo.m_Clip;
            if (!m_Audio.isPlaying) {
                m_Audio.Play ();
            } else {
                m_Audio.Stop ();
                m_Audio.Play ();
            }
        }
        m_Audio.PlayOneShot (shotClip);

        // Old buttons are removed first so only the selected model's topics remain under
        // btnParent.
        if (ButtonList.Count > 0) {
            foreach (GameObject item in ButtonList) {
                Destroy (item);
            }

            ButtonList.Clear ();

            Resources.UnloadUnusedAssets ();

        }
        CreatContentButton (mainModels [id].GetComponent<textstr> ().text);
    }

    private void CreatContentButton (string tmp)
    {
        // Expects a JSON array of objects with ButName and Content; anything else builds no
        // buttons.
        textData = JsonMapper.ToObject (tmp);

        if (textData.IsArray) {

            for (int a = 0; a < textData.Count; a++) {

                GameObject btnObj = Instantiate (this.btnObj);

                btnObj.name = "btn" + a;




                btnObj.transform.SetParent (btnParent.transform);

                // SetParent keeps world scale by default, so local scale is reset under the layout
                // parent.
                btnObj.transform.localScale = Vector3.one;

                Button temp = btnObj.GetComponent<Button> ();
                // btnObj is declared inside the loop, so each listener captures its own button.
                temp.onClick.AddListener (() => {
                    onClick (btnObj);
                });
                btnObj.transform.Find ("Text").GetComponent<Text> ().text = textData [a] ["ButName"].ToString ();

                btnObj.GetComponent<AnimationClipName> ().m_AnimationClipName = textData [a] ["Content"].ToString ();

                ButtonList.Add (btnObj);

            }

            // n buttons of 50 with n − 1 gaps of 30: 3 buttons give 150 + 60 = 210.
            btnParent.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, textData.Count * 50 + (textData.Count - 1) * 30);
        }
    }

    void onClick (GameObject obj)
    {

        Debug.Log (obj.GetComponent<AnimationClipName> ().m_AnimationClipName);

        // Slides the top window in, shows the button's Content text and sizes the text rect to its
        // preferred height.
        tp_TopWindows.PlayForward ();

        //赋值
        dataText.text = obj.GetComponent<AnimationClipName> ().m_AnimationClipName;

        //设置大小
        rect.sizeDelta = new Vector2 (0, dataText.preferredHeight);

        m_Scrollbar.value = 1;

    }


    public void ButtonTopWindowsPlayReverse ()
    {
        tp_TopWindows.PlayReverse ();
    }

    public void PlaySound ()
    {
        // Replays the last narration clip, ignoring the call while audio is already playing.
        if (m_Audio.clip != null) {
            if (!m_Audio.isPlaying) {
                m_Audio.Play ();
            }
        }
    }

    #region 返回按钮
    public void BackMain ()
    {
        StaticVaule.isPlay = false;
        // Unload(true) also destroys objects that were loaded from the bundle.
        SceneManager.LoadScene ("Load");
        if (m_AssetBundle != null) {
            m_AssetBundle.Unload (true);
        }
    }
    #endregion
}
/// <summary>
/// Per-model data set in WaitAndPrint: the name of the content asset and an optional narration clip
/// that GetModelMssage plays.
/// </summary>
public class PlantInfo : MonoBehaviour {
	public string m_Content;

	public AudioClip m_Clip;
}

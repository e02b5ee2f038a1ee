/*
 * Loads an asset bundle from the persistent data folder, reads its "info" JSON array and
 * instantiates one model per entry under the matching ModelParent slot at 0.05 scale, one every
 * half second, while a label and fill image show progress. Each model gets a PlantInfo with its
 * content asset name and optional clip, a textstr with the content text, and an AudioSource. The
 * AR camera is stopped in Start and started again once loading ends or the bundle fails to open.
 * ModelLost and GetModelMssage move models between an AR parent and their slots, switching their
 * layer between "model" and "Default". GetModelMssage also selects a model, plays its clip and
 * builds its content buttons, and OnModel toggles the selected model's third child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.SceneManagement;

public class SportDown : MonoBehaviour
{
    /// <summary>
    /// Models in load order; index i matches data entry i and slot ModelParent[i].
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();
    public List<GameObject> ButtonList = new List<GameObject>();
    /// <summary>
    /// Tap sounds; one is picked at random for each tap on an animated model.
    /// </summary>
    public AudioClip[] clickClips;
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public uTools.TweenPosition tp_TopWindows;
    WWW www;

    bool isDown;
    AssetBundle m_AssetBundle;
    JsonData data;
    JsonData textData;
    JsonData animatorData;

    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    public Text dataText;
    private Animation m_CurAnimation;

    public AudioSource m_Audio;
    public AudioClip shotClip;
    public Transform arParentTrans;
    public string fileName;

    /// <summary>
    /// Index last passed to GetModelMssage, which OnModel acts on; it is 0 until the first
    /// selection.
    /// </summary>
    int modelID;

    public Transform[] ModelParent = new Transform[10];
    /// <summary>
    /// Next data entry to instantiate, which is also the count of models loaded so far.
    /// </summary>
    private int instanceID;

    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;

    private AssetBundleCreateRequest bundleLoadRequest;


    void OnEnable()
    {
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
        // The camera stays off during loading and is started again by either exit of
        // LoadAssetBundle or WaitAndPrint.
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
        StartCoroutine("LoadAssetBundle");

    }

    void Update()
    {
        if (isDown)
        {
      // Progress runs from 0 to 1, so a progress of 0.5 displays as 50.
      progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";

        }
    }

    IEnumerator LoadAssetBundle()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;
        yield return bundleLoadRequest;

        m_AssetBundle = bundleLoadRequest.assetBundle;
        // If the bundle is null, loading stops here: the camera starts again and the loading
        // screen closes.
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }

        UnityEngine.Object infoText = m_AssetBundle.LoadAsset("info");
        string intro = infoText.ToString();
        // Each array entry needs name, contentjson and audio fields, which WaitAndPrint reads.
        data = JsonMapper.ToObject(intro);

        progressLabels.text = "数据分解中:";

        // If info is not an array, no models are created and the loading screen stays up.
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }

        // A started coroutine runs up to its first yield, so the first model is already placed
        // here.
        isDown = false;
    }

    /// <summary>
    /// Places the model for data[instanceID], then either ends loading or waits 0.5 seconds and
    /// starts a new run for the next index, giving one model per half second.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        // Slots are chosen by index, so data may hold no more entries than ModelParent has slots.
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
        tempobj.AddComponent<PlantInfo>();
        tempobj.GetComponent<PlantInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // An audio name of one character or less leaves m_Clip null.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<PlantInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        // contentjson names a text asset whose content becomes the button JSON used by
        // CreatContentButton.
        UnityEngine.Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<PlantInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
        tempobj.AddComponent<AudioSource>();
        mainModels.Add(tempobj);
        instanceID++;
    Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
    // With 5 entries, after the third model the fill is 3 × 0.2 = 0.6.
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
            // Unload(false) releases the bundle file while keeping the models, clips and text
            // already loaded.
            m_AssetBundle.Unload(false);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            // This run ends right after starting the next, so only one chain is alive at a time.
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Instantiates every entry in a single frame; unlike WaitAndPrint it sets no scale and adds no
    /// textstr.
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
    /// Moves model id under arParentTrans at unit scale, stops its own AudioSource and puts its
    /// whole hierarchy on the "model" layer; GetModelMssage undoes the move and the layer.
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

        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if (mainModels[id].GetComponent<AudioSource>().isPlaying)
            {
                mainModels[id].GetComponent<AudioSource>().Stop();
            }
        }

        // GetComponentsInChildren includes the root transform, so the model itself changes layer
        // too.
        Transform[] ts = mainModels[id].transform.GetComponentsInChildren<Transform>();
        foreach (Transform t in ts)
        {
            t.gameObject.layer = LayerMask.NameToLayer("model");
        }
    }

    void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            // A picked object needs at least one child; only those whose first child has an
            // Animation react.
            if (gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>() != null)
            {
                // Random.Range with ints excludes the upper bound, so with 3 clips the index is 0,
                // 1 or 2.
                m_Audio.PlayOneShot(clickClips[UnityEngine.Random.Range(0, clickClips.Length)]);
                gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>().Play();

            }

        }
    }


    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            // Only models moved away, for example by ModelLost, go back into their slot at 0.05
            // scale and return to the Default layer.
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);

                Transform[] ts = mainModels[i].transform.GetComponentsInChildren<Transform>();
                foreach (Transform t in ts)
                {
                    t.gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }
        }

        modelID = id;

        if (mainModels[modelID] != null)
        {
            // Child index 2 of the selected model is shown on selection and toggled by OnModel, so
            // each model needs at least three children.
            if (!mainModels[modelID].transform.GetChild(2).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(2).gameObject.SetActive(true);
            }

        }

        // Stops the model's own AudioSource; the narration plays through m_Audio instead.
        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if (mainModels[id].GetComponent<AudioSource>().isPlaying)
            {
                mainModels[id].GetComponent<AudioSource>().Stop();
            }
        }

        PlantInfo plantInfo = mainModels[id].GetComponent<PlantInfo>();
        if (plantInfo.m_Clip != null)
        {
            m_Audio.clip = plantInfo.m_Clip;
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
            else
            {
                // Stop then Play restarts playback, so the newly assigned clip starts from its
                // beginning even if something was playing.
                m_Audio.Stop();
                m_Audio.Play();
            }
        }
        // shotClip plays as a one-shot layered over the narration.
        m_Audio.PlayOneShot(shotClip);
        // The previous model's buttons are destroyed before the new set is built.
        if (ButtonList.Count > 0)
        {
            foreach (GameObject g in ButtonList)
            {
                Destroy(g);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }

        CreatContentButton(mainModels[id].GetComponent<textstr>().text);
    }

    void CreatContentButton(string tmp)
    {

        textData = JsonMapper.ToObject(tmp);

        if (textData.IsArray)
        {

            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tp = Instantiate(btnObj);
                tp.name = "btn" + i;

                tp.transform.SetParent(btnParent.transform);
                tp.transform.localScale = Vector3.one;
                Button bt = tp.GetComponent<Button>();
                // tp is declared inside the loop, so each listener captures its own button rather
                // than the last one.
                bt.onClick.AddListener(() =>
                {
                    onClick(tp);
                });
                tp.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tp);

            }
            // 50 per button plus 30 per gap: 4 entries give 200 + 90 = 290.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }

    }

    void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();

        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The text box grows to the text's preferred height so the scroll view fits it.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }

    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }

    public void PlaySound()
    {
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }

    }

    /// <summary>
    /// Flips the active state of child 2 on the model chosen by the last GetModelMssage call.
    /// </summary>
    public void OnModel()
    {
        Debug.Log(mainModels[modelID].transform.GetChild(2).gameObject.name);
        if (mainModels[modelID] != null)
        {
            if (mainModels[modelID].transform.GetChild(2).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                mainModels[modelID].transform.GetChild(2).gameObject.SetActive(true);
            }

        }
    }

    public void BackMain()
    {
    StaticVaule.isPlay = false;
    // LoadScene completes on the next frame, so the unload below still runs; Unload(true) also
    // destroys objects loaded from the bundle.
    SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
        {
            m_AssetBundle.Unload(true);
        }
    }


}

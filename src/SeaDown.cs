/*
 * Loads an AssetBundle from persistent storage, builds one model for each entry of the bundle's
 * "info" JSON array, and handles taps, selection and the info panel for those models. Start stops
 * the Vuforia camera and starts LoadAssetBundle, which hands off to WaitAndPrint. WaitAndPrint
 * instantiates one model every half second and turns the camera back on after the last one.
 * mainModels is filled in JSON order, so the ids passed to ModelLost, GetModelMssage and OnModel
 * are positions in that array. Selecting a model moves every model back to its slot, plays its
 * clips and rebuilds the content buttons from its text.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Vuforia;
using uTools;
using LitJson;

public class SeaDown : MonoBehaviour
{

    public Scrollbar m_Scrollbar;
    public RectTransform rect;

    public TweenPosition tp_TopWindows;

    /// <summary>
    /// Set only while the bundle request is pending, so Update reads bundleLoadRequest's progress
    /// only during that time.
    /// </summary>
    private WWW www;
    private bool isDown;

    /// <summary>
    /// Kept after loading so BackMain can unload it; WaitAndPrint unloads it with false, so models
    /// already built stay alive.
    /// </summary>
    AssetBundle m_AssetBundle;

    /// <summary>
    /// Parsed "info" array; each entry needs "name", "contentjson", "audio" and "shotAudio", and
    /// all but the two excluded names also need "direction".
    /// </summary>
    JsonData data;

    JsonData textData;
    JsonData animatorData;




    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    public Text dataText;

    private Animation m_CurAnimation;

    public List<GameObject> mainModels = new List<GameObject>();
    public List<GameObject> ButtonList = new List<GameObject>();

    public AudioSource m_Audio;
    public AudioClip shotClip;

    public Transform arParentTrans;


    /// <summary>
    /// One slot per JSON entry, matched by index; model i is instantiated under and returned to
    /// ModelParent[i].
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    public string fileName;

    /// <summary>
    /// Index into mainModels of the model last handled by ModelLost or GetModelMssage, used by
    /// OnModel; it starts at 0.
    /// </summary>
    int modelID;
    /// <summary>
    /// Next JSON entry for WaitAndPrint to build; it also counts the models built so far.
    /// </summary>
    int instanceID = 0;

    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;

    /// <summary>
    /// The tap handler is added on enable and removed on both disable and destroy, so it is never
    /// attached twice.
    /// </summary>
    private void OnEnable()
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
        // The camera stays stopped while the bundle loads; it is started again after the last
        // model is instantiated, or when the bundle fails to load.
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
        StartCoroutine("LoadAssetBundle");
    }

    private void Update()
    {
        if (isDown)
        {
            // Progress runs from 0 to 1, so 0.5 is shown as 50.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress  * 100).ToString() + "%";
        }
    }

    AssetBundleCreateRequest bundleLoadRequest;
    IEnumerator LoadAssetBundle()
    {
        // The bundle is read from Application.persistentDataPath joined with fileName.
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;
        yield return bundleLoadRequest;

        m_AssetBundle = bundleLoadRequest.assetBundle;

        // On failure the camera is restarted here, because WaitAndPrint will not run to do it.
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }
        // The "info" asset's ToString text is parsed as JSON.
        UnityEngine.Object info = m_AssetBundle.LoadAsset("info");

        string intro = info.ToString();

        data = JsonMapper.ToObject(intro);
        progressLabels.text = "数据分解中:";

        // Model building starts only for an array; for any other JSON no model is created.
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }
        isDown = false;
    }

    /// <summary>
    /// Builds the model for data[instanceID], then starts itself again by name after 0.5 s until
    /// every entry is done, so the work is spread over frames.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.AddComponent<SeaInfo>();
        // contentjson holds the name of another bundle asset whose text is loaded below.
        tempobj.GetComponent<SeaInfo>().m_Content = data[instanceID]["contentjson"].ToString();

        if ((data[instanceID]["name"].ToString() != "4jushi") && (data[instanceID]["name"].ToString() != "26haixing"))
        {
            // Child 0 is the part that spins: it gets a random starting yaw, and SeftRotation
            // receives that angle and the entry's direction.
            tempobj.transform.GetChild(0).localRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
            tempobj.transform.GetChild(0).gameObject.AddComponent<SeftRotation>();
            tempobj.transform.GetChild(0).gameObject.GetComponent<SeftRotation>().angle = tempobj.transform.GetChild(0).localEulerAngles.y;
            tempobj.transform.GetChild(0).gameObject.GetComponent<SeftRotation>().direction = data[instanceID]["direction"].ToString();
            if (tempobj.transform.GetChild(0).transform.Find("BubblesUp") != null)
            {
                tempobj.transform.GetChild(0).transform.Find("BubblesUp").gameObject.SetActive(false);
            }
        }

        // Names of zero or one character mean no clip, so the slot stays null.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<SeaInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }

        if (data[instanceID]["shotAudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<SeaInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotAudio"].ToString()) as AudioClip;
        }

        UnityEngine.Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<SeaInfo>().m_Content);


        // The content asset's text is kept in textstr, which GetModelMssage later parses into
        // buttons.
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();

        // Each model gets its own AudioSource, which On_SimpleTap uses for the shot clip.
        tempobj.AddComponent<AudioSource>();

        mainModels.Add(tempobj);

        instanceID++;

        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
        // Fill grows by one share per model; with 4 entries it goes 0.25, 0.5, 0.75, 1.
        loadingImage.fillAmount = instanceID *(1.0f / data.Count);

        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_BACK);
            CameraDevice.Instance.Start();
            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }
            // Unload(false) frees the bundle data but keeps the instantiated models and loaded
            // clips.
            m_AssetBundle.Unload(false);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }

    /// <summary>
    /// Moves model id under arParentTrans, clearing its local position, rotation and scale, then
    /// ends its spin; the parent's rotation and scale are reset only when it is set.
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

        modelID = id;

        if (mainModels[id].transform.GetChild(0).GetComponent<SeftRotation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<SeftRotation>().OnRotOver();
        }

    }

    void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            // Only child 0 carries SeftRotation, so the SeaInfo and AudioSource are read from its
            // parent, the model root.
            if (gesture.pickedObject.GetComponent<SeftRotation>() != null)
            {
                gesture.pickedObject.GetComponent<SeftRotation>().OnRotStart();

                if (gesture.pickedObject.transform.parent.GetComponent<SeaInfo>() != null)
                {
                    // A shot clip already playing is left alone, so repeated taps do not restart
                    // it.
                    if (!gesture.pickedObject.transform.parent.GetComponent<AudioSource>().isPlaying)
                    {
                        gesture.pickedObject.transform.parent.GetComponent<AudioSource>().clip = gesture.pickedObject.transform.parent.GetComponent<SeaInfo>().m_ShotClip;
                        gesture.pickedObject.transform.parent.GetComponent<AudioSource>().Play();
                    }
                }

                if (gesture.pickedObject.transform.Find("BubblesUp") != null)
                {
                    gesture.pickedObject.transform.Find("BubblesUp").gameObject.SetActive(true);
                }
            }
        }
    }


    /// <summary>
    /// Selects model id: puts every model back in its slot, silences and stops the chosen one,
    /// plays its clip, and rebuilds the content buttons.
    /// </summary>
    public void GetModelMssage(int id)
    {
        modelID = id;

        for (int i = 0; i < mainModels.Count; i++)
        {
            // Models moved elsewhere, for example by ModelLost, go back to their own slot at scale
            // 0.2; models already there are left untouched.
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            }
        }

        if (mainModels[id].transform.GetChild(0).transform.Find("BubblesUp") != null)
        {
            mainModels[id].transform.GetChild(0).transform.Find("BubblesUp").gameObject.SetActive(false);
        }

        //取消关掉声音
        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if (mainModels[id].GetComponent<AudioSource>().isPlaying)
            {
                mainModels[id].GetComponent<AudioSource>().Stop();
            }
        }
        if (mainModels[id].transform.GetChild(0).GetComponent<SeftRotation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<SeftRotation>().OnRotOver();
        }

        //交作品播放声音
        SeaInfo info = mainModels[id].GetComponent<SeaInfo>();

        if (info.m_Clip != null)
        {
            m_Audio.clip = info.m_Clip;
            // Stop followed by Play makes the new clip start from the beginning even when a clip
            // is already playing.
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
            else {
                m_Audio.Stop();
                m_Audio.Play();
            }
        }

        // PlayOneShot layers shotClip over the model clip without replacing m_Audio.clip.
        m_Audio.PlayOneShot(shotClip);

        // The previous model's buttons are destroyed before the new ones are built, so only one
        // set is ever listed.
        if (ButtonList.Count > 0)
        {
            foreach (GameObject obj in ButtonList)
            {
                Destroy(obj);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        CreatContentButton(mainModels[id].GetComponent<textstr>().text);

    }

    void CreatContentButton(string tmp)
    {

        // The text must be a JSON array of objects with "ButName" and "Content"; any other JSON
        // creates no buttons.
        textData = JsonMapper.ToObject(tmp);

        if (textData.IsArray)
        {
            for (int i = 0; i < textData.Count; i++)
            {
                GameObject tempBtn = Instantiate(btnObj);
                tempBtn.name = "btn" + i;
                tempBtn.transform.SetParent(btnParent.transform);
                tempBtn.transform.localScale = Vector3.one;
                Button btn = tempBtn.GetComponent<Button>();

                // tempBtn is declared inside the loop, so each listener captures its own button.
                btn.onClick.AddListener(delegate ()
                {
                    onClick(tempBtn);
                });

                tempBtn.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tempBtn.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tempBtn);
            }
            // Each button takes 50 units of height and each gap between buttons 30; for 3 buttons
            // that is 150 + 60 = 210, and an empty array gives -30.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }
    }


    /// <summary>
    /// Shows the button's stored Content in dataText, replays the top window tween from its start,
    /// and sizes rect to fit the text.
    /// </summary>
    void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }

    /// <summary>
    /// Toggles child 1 of the model at modelID on or off.
    /// </summary>
    public void OnModel()
    {
        if (mainModels[modelID] != null)
        {
            if (mainModels[modelID].transform.GetChild(1).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(1).gameObject.SetActive(false);
            }
            else
            {
                mainModels[modelID].transform.GetChild(1).gameObject.SetActive(true);
            }
        }
    }


    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }

    public void PlaySound()
    {
        // Resumes m_Audio only when a clip has been assigned and it is not already playing.
        if (m_Audio.clip != null &&!m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }

    public void BackMain()
    {
        StaticVaule.isPlay = false;
        // LoadScene finishes on a later frame, so the Unload(true) below still runs in this call
        // and also destroys objects loaded from the bundle.
        SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
        {
            m_AssetBundle.Unload(true);
        }
    }
}

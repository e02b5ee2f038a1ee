/*
 * Loads an asset bundle from the app's persistent data folder, reads its "info" JSON array, and
 * instantiates one model per entry under the matching ModelParent slot, half a second apart, while
 * a label and a fill image report progress. Each model gets a TrafficInfo with its content asset
 * name and optional clips, a textstr holding the content text, and an AudioSource. The AR camera
 * is stopped in Start and started again only when loading finishes or the bundle fails to open.
 * Afterwards, GetModelMssage selects a model by index, plays its clips and builds one button per
 * entry of its content JSON. Tapping a button slides in a window showing that entry's text, and
 * tapping a model plays its animation and spawns effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.SceneManagement;

public class AnQuanDown : MonoBehaviour
{
    /// <summary>
    /// Models in load order; index i matches data entry i and the slot ModelParent[i] it was placed
    /// in.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();
    /// <summary>
    /// Content buttons for the currently selected model; GetModelMssage destroys and clears them
    /// before building a new set.
    /// </summary>
    public List<GameObject> ButtonList = new List<GameObject>();
    public GameObject BoomObj;
    public GameObject Boom;
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public uTools.TweenPosition tp_TopWindows;
    WWW www;

    /// <summary>
    /// True only while the bundle file is being read, so Update shows its progress.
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
    private Animation m_CurAnimation;

    public AudioSource m_Audio;
    public AudioClip shotClip;
    public Transform arParentTrans;
    public string fileName;
    public AudioSource m_ShotAudio;

    public Transform[] ModelParent = new Transform[10];
    /// <summary>
    /// Index of the next data entry to instantiate, which is also the count of models loaded so
    /// far.
    /// </summary>
    private int instanceID;

    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;
  int ID;

    private AssetBundleCreateRequest bundleLoadRequest;


    void OnEnable()
    {
        // Both OnDisable and OnDestroy remove this handler, so taps reach it only while the
        // component is enabled.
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
        // The camera stays off for the whole load; the failure branch of Startload and the last
        // step of WaitAndPrint both start it again.
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
        StartCoroutine("Startload");

    }

    void Update()
    {
        if (isDown)
        {
      // Progress runs from 0 to 1, so a progress of 0.5 displays as 50.
      progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
     

        }
    }

    /// <summary>
    /// The bundle must already exist under persistentDataPath. If info is not an array, the
    /// loading screen never closes.
    /// </summary>
    IEnumerator Startload()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;
        yield return bundleLoadRequest;

        m_AssetBundle = bundleLoadRequest.assetBundle;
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
        // Each array entry needs name, contentjson, audio and shotAudio fields, which WaitAndPrint
        // reads.
        data = JsonMapper.ToObject(intro);
        
        progressLabels.text = "数据分解中:";

        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }

        // A started coroutine runs up to its first yield, so WaitAndPrint has already placed the
        // first model by this point.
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
        tempobj.name = data[instanceID]["name"].ToString();
        // Models are slotted by index, so data must hold no more entries than ModelParent has
        // slots.
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        tempobj.AddComponent<TrafficInfo>();
        tempobj.GetComponent<TrafficInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // An audio name of one character or less leaves m_Clip unset.
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<TrafficInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotAudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<TrafficInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotAudio"].ToString()) as AudioClip;
        }
        // contentjson names a text asset in the bundle; its text becomes the button JSON that
        // CreatContentButton parses.
        UnityEngine.Object contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<TrafficInfo>().m_Content);
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
        tempobj.AddComponent<AudioSource>();

        mainModels.Add(tempobj);
        instanceID++;
    Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
    // With 4 entries, after the second model instanceID is 2 and the fill is 2 × 0.25 = 0.5.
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
            // Unload(false) releases the bundle but keeps the models, clips and text already
            // loaded from it.
            m_AssetBundle.Unload(false);
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            // This run ends right after starting the next one, so only one chain is active at a
            // time.
            StartCoroutine("WaitAndPrint");
        }
    }

    public void ModelLost(int id)
    {
        if (arParentTrans != null)
        {
            arParentTrans.localRotation = Quaternion.Euler(Vector3.zero);
            arParentTrans.localScale = Vector3.one;
        }
        // Moves the model out of its slot and under arParentTrans at unit scale; GetModelMssage
        // later puts it back at 0.2 scale.
        mainModels[id].transform.SetParent(arParentTrans);
        mainModels[id].transform.localPosition = Vector3.zero;
        mainModels[id].transform.localScale = Vector3.one;
        mainModels[id].transform.localRotation = Quaternion.Euler(0, 0, 0);

    }

    void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            Debug.Log(gesture.pickedObject.name);
            // A picked object must have at least one child; only those whose first child carries
            // an Animation play it and spawn the Boom effect.
            if (gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>() != null)
            {
                gesture.pickedObject.transform.GetChild(0).GetComponent<Animation>().Play();
                if (gesture.pickedObject.transform.GetComponent<TrafficInfo>() != null)
                {
                    m_ShotAudio.PlayOneShot(gesture.pickedObject.transform.GetComponent<TrafficInfo>().m_ShotClip);
                }
                GameObject boom = Instantiate(Boom);
                // The effect is placed under the object at ground height y = 0.
                boom.transform.position=new  Vector3(gesture.pickedObject.transform.position.x, 0,gesture.pickedObject.transform.position.z);

            }
            if (gesture.pickedObject.name== "4xiaofangshuan")
            {
                // Each tap on this object flips the active state of the object at child 0, then
                // child 0, then child 1.
                if (gesture.pickedObject.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.activeSelf)
                {
                    gesture.pickedObject.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                }
                else
                {
                    gesture.pickedObject.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);
                }
            }
            else if (gesture.pickedObject.name== "8shandian")
            {
                // An object with this name spawns BoomObj at ground height below it.
                GameObject boom2 = Instantiate(BoomObj);
                boom2.transform.position = new Vector3(gesture.pickedObject.transform.position.x, 0, gesture.pickedObject.transform.position.z);
            }
        }
    }

    public void OnModel()
    {

    }

    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            // Only models that were moved elsewhere, for example by ModelLost, are reset into
            // their slot.
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            }
        }
        if (m_ShotAudio!=null&& m_ShotAudio.isPlaying)
        {
            m_ShotAudio.Stop();
        }
        ID = id;
        TrafficInfo trafficInfo = mainModels[id].GetComponent<TrafficInfo>();
        if (trafficInfo.m_Clip != null)
        {
            m_Audio.clip = trafficInfo.m_Clip;
            // Stop then Play restarts playback, so the newly assigned clip starts from its
            // beginning even if something was playing.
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
        // shotClip plays as a one-shot layered over the model's clip.
        m_Audio.PlayOneShot(shotClip);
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
            // Each button is 50 high with 30 between buttons: 3 entries give 3 × 50 + 2 × 30 =
            // 210.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }

    }

    void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();

        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // The text box takes the text's preferred height so the scroll view fits the new content.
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

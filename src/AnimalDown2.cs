/*
 * Loads an AssetBundle file from the persistent data path, parses its "info" JSON array and
 * instantiates one model per entry into the matching ModelParent slot, one every half second, with
 * a fill bar for progress. The Vuforia camera is stopped in Awake and started again when loading
 * ends or the bundle fails to load. Each model gets an AnimalInfo holding its Animation, the names
 * of its JSON assets and its audio clips. UI callbacks then pick a model, build buttons from that
 * model's JSON, play animations and show text, while taps on a model play a random clip and return
 * it to idle after a delay. Indices into mainModels, data and ModelParent refer to the same entry,
 * so any id passed in must be below the number of models loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LitJson;

public class AnimalDown2 : MonoBehaviour {

    /// <summary>
    /// Multiplies the 0.15 base scale of models placed in their slots; for example 2.0 gives a
    /// local scale of 0.3.
    /// </summary>
    public float modeSize = 1.0f;
    public GameObject Boom;
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public uTools.TweenPosition tp_TopWindows;
    WWW www;
    /// <summary>
    /// Update reads bundleLoadRequest only while this is true, because the request is null until
    /// Startload creates it.
    /// </summary>
    private bool isDown = false;
    AssetBundle m_AssetBundle;
    /// <summary>
    /// Parsed "info" array; each entry is read for the keys name, contentjson, animator, audio and
    /// shotaudio.
    /// </summary>
    JsonData data;
    JsonData textData;
    /// <summary>
    /// Shared by the loaders and CreatAnimatorButton, and overwritten on each parse.
    /// </summary>
    JsonData animatorData;
    public List<GameObject> mainModels = new List<GameObject>();
    public GameObject btnAnimatorParent;
    public GameObject btnObj;
    public GameObject btnParent;
    /// <summary>
    /// Holds both animator and content buttons, so GetModelMssage can destroy them all at once
    /// before building a new set.
    /// </summary>
    public List<GameObject> ButtonList = new List<GameObject>();
    public Text dataText;
    Animation m_CurAnimation;
    /// <summary>
    /// Slot i receives model i, so with ten slots an entry at index 10 or above cannot be placed.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];
    public AudioSource m_Audio;

    public AudioClip shotClip;
    public Transform arParentTrans; // AR目标图
    public string fileName;

    /// <summary>
    /// Index of the selected model; OnModel toggles the label of this model.
    /// </summary>
    private int modelID = 0;
    /// <summary>
    /// Index of the next entry WaitAndPrint will load; it only counts upward.
    /// </summary>
    private int instanceID = 0;
    public GameObject Loading;
    public Image loadingImage;
    public Text progressLabels;

    AssetBundleCreateRequest bundleLoadRequest;
    /// <summary>
    /// Handle to the pending return to idle, kept so a later tap can cancel it.
    /// </summary>
    Coroutine wtCoroutine;

    /// <summary>
    /// Subscribes here; OnDisable and OnDestroy both unsubscribe, and removing a handler that is
    /// not attached to a C# event has no effect, so calling it twice does no harm.
    /// </summary>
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

    void Awake()
    {
        // The camera stays off during loading and is restarted by Startload's failure branch or by
        // WaitAndPrint after the last model.
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
    }

    // Use this for initialization
    void Start () {
        StartCoroutine("Startload");
    }
	// Update is called once per frame
	void Update () {

        if (isDown)
        {
            // progress runs from 0 to 1, so a value of 0.5 is shown as 50%.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
        }

    }
    IEnumerator Startload()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;

        // Suspends until the asynchronous load finishes, so assetBundle can be read below.
        yield return bundleLoadRequest;

        m_AssetBundle = bundleLoadRequest.assetBundle;
        // The result is null when the file is missing or is not a valid bundle; the camera is then
        // restored, the loading panel hidden and the coroutine ends.
        if (m_AssetBundle == null)
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }
        // Depends on the asset's ToString returning its text, as a TextAsset does.
        var intro = m_AssetBundle.LoadAsset("info").ToString();
        data = JsonMapper.ToObject(intro);

        progressLabels.text = "数据分解中:";
        // If the data is not an array, no model is created, and the loading panel and camera stay
        // as they are.
        if (data.IsArray)
        {
            StartCoroutine("WaitAndPrint");
        }
        // StartCoroutine runs WaitAndPrint up to its first yield before returning, so the first
        // model already exists when progress text updates stop.
        isDown = false;
    }

    /// <summary>
    /// Loads a single entry per run, then waits 0.5 s and starts a new run of itself rather than
    /// looping; four entries load at about 0, 0.5, 1.0 and 1.5 s. It expects at least one entry.
    /// </summary>
    IEnumerator WaitAndPrint()
    {


        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        // Renaming removes the "(Clone)" suffix Instantiate adds, so the name matches the entry,
        // which On_SimpleTap compares against.
        tempobj.name = data[instanceID]["name"].ToString();
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f) * modeSize;
        tempobj.AddComponent<AnimalInfo>();
        // The prefab must keep its Animation on child 0; child 1 is the label that is shown and
        // hidden elsewhere.
        tempobj.GetComponent<AnimalInfo>().m_Animation = tempobj.transform.GetChild(0).GetComponent<Animation>();
        tempobj.GetComponent<AnimalInfo>().m_Content = data[instanceID]["contentjson"].ToString();

        //定位Tag内容
        if (data[instanceID]["animator"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_AnimalIntro = data[instanceID]["animator"].ToString();
            var animatorAsset = m_AssetBundle.LoadAsset(data[instanceID]["animator"].ToString());
            var tmp = animatorAsset.ToString();
            // Each element's Content is a clip name, collected for random playback when the model
            // is tapped.
            animatorData = JsonMapper.ToObject(tmp);
            if (animatorData.IsArray)
            {
                for (int i = 0; i < animatorData.Count; i++)
                {
                    tempobj.GetComponent<AnimalInfo>().animationClipName.Add(animatorData[i]["Content"].ToString());
                }
            }
        }

        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotaudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotaudio"].ToString()) as AudioClip;
        }
        // Root-level AudioSource used by the tap handlers for m_ShotClip, separate from the shared
        // m_Audio.
        tempobj.AddComponent<AudioSource>();
        mainModels.Add(tempobj);

        instanceID++;
        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
        // For example, after 3 of 4 entries the bar is 0.75 full.
        loadingImage.fillAmount = instanceID * (1.0f / data.Count);
        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
            // After the last model the camera is turned on again and the loading panel is hidden.
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            print("-------" + Vuforia.CameraDevice.Instance.IsActive());

            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }
    /// <summary>
    /// Same per-entry setup as WaitAndPrint but done for all entries in one frame, with a fixed
    /// 0.15 scale and without renaming the clones.
    /// </summary>
    void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject tempobj = GameObject.Instantiate(obj);
                tempobj.transform.parent = ModelParent[i];
                tempobj.transform.localPosition = Vector3.zero;
                tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                tempobj.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
                tempobj.AddComponent<AnimalInfo>();
                tempobj.GetComponent<AnimalInfo>().m_Animation = tempobj.transform.GetChild(0).GetComponent<Animation>();
                tempobj.GetComponent<AnimalInfo>().m_Content = data[i]["contentjson"].ToString();

                if (data[i]["animator"].ToString().Length > 1)
                {
                    tempobj.GetComponent<AnimalInfo>().m_AnimalIntro = data[i]["animator"].ToString();
                    var animatorAsset = m_AssetBundle.LoadAsset(data[i]["animator"].ToString());
                    var tmp = animatorAsset.ToString();
                    animatorData = JsonMapper.ToObject(tmp);
                    if (animatorData.IsArray)
                    {
                        for (int j = 0; j < animatorData.Count; j++)
                        {
                            tempobj.GetComponent<AnimalInfo>().animationClipName.Add(animatorData[j]["Content"].ToString());
                        }
                    }
                }

                if (data[i]["audio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<AnimalInfo>().m_Clip = m_AssetBundle.LoadAsset(data[i]["audio"].ToString()) as AudioClip;
                }
                if (data[i]["shotaudio"].ToString().Length > 1)
                {
                    tempobj.GetComponent<AnimalInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[i]["shotaudio"].ToString()) as AudioClip;
                }
                tempobj.AddComponent<AudioSource>();
                mainModels.Add(tempobj);

            }
        }
    }
    //显示3D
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
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("idle");
        }
        if (mainModels[modelID] != null && !mainModels[modelID].transform.GetChild(1).gameObject.activeSelf)
        {
            mainModels[modelID].transform.GetChild(1).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Two cases: the object named "24huoshan" spawns Boom, and any other model whose picked
    /// collider sits on a direct child of the AnimalInfo root plays a random listed clip.
    /// </summary>
    private void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            if (gesture.pickedObject.name == "24huoshan")
            {
                if (Boom != null)
                {
                    GameObject boom = Instantiate(Boom);
                    // Boom appears at the position of the picked object's child 0, and the shot
                    // clip plays on the picked object's own AudioSource.
                    boom.transform.position = gesture.pickedObject.transform.GetChild(0).position;
                    gesture.pickedObject.GetComponent<AudioSource>().PlayOneShot(gesture.pickedObject.GetComponent<AnimalInfo>().m_ShotClip);
                }
            }
            else if (gesture.pickedObject.transform.parent.GetComponent<AnimalInfo>() != null)
            {
                AnimalInfo info = gesture.pickedObject.transform.parent.GetComponent<AnimalInfo>();
                if (info.animationClipName.Count > 0)
                {
                    // The integer Random.Range excludes its maximum, so every listed clip index
                    // can be chosen.
                    int clipNameId = Random.Range(0, info.animationClipName.Count);
                    info.m_Animation.CrossFade(info.animationClipName[clipNameId]);
                    float clipLength = info.m_Animation[info.animationClipName[clipNameId]].length;
                    // The integer Random.Range(1, 3) yields 1 or 2, so a 2 s clip returns to idle
                    // after 2 or 4 s.
                    float randomClipTime = clipLength * Random.Range(1, 3);
                    // Cancels a pending return to idle from an earlier tap, so a newer animation is
                    // not cut short; the model loading goes on.
                    if (wtCoroutine != null)
                    {
                        StopCoroutine(wtCoroutine);
                    }
                    wtCoroutine = StartCoroutine(OnWaitTimeOver(info.m_Animation, randomClipTime, info.GetComponent<AudioSource>()));
                    if (info.m_ShotClip != null)
                    {
                        info.GetComponent<AudioSource>().clip = info.m_ShotClip;
                        info.GetComponent<AudioSource>().Play();
                    }

                }
            }
        }
    }

    /// <summary>
    /// Waits m_time seconds, then blends back to idle and stops that model's audio if it is still
    /// playing.
    /// </summary>
    IEnumerator OnWaitTimeOver(Animation anim, float m_time, AudioSource m_audio)
    {
        yield return new WaitForSeconds(m_time);
        anim.CrossFade("idle");
        if (m_audio.isPlaying)
        {
            m_audio.Stop();
        }
    }
    /// <summary>
    ///  switch模型
    /// </summary>
    /// <param name="id"></param>
    public void GetModelMssage(int id)
    {
        for (int i = 0; i < mainModels.Count; i++)
        {
            if (mainModels[i].transform.parent != ModelParent[i])
            {
                mainModels[i].transform.parent = ModelParent[i];
                mainModels[i].transform.localPosition = Vector3.zero;
                mainModels[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
                mainModels[i].transform.localScale = new Vector3(0.15f, 0.15f, 0.15f) * modeSize;
            }
        }
        modelID = id;
        if (mainModels[modelID] != null && !mainModels[modelID].transform.GetChild(1).gameObject.activeSelf)
        {
            mainModels[modelID].transform.GetChild(1).gameObject.SetActive(true);
        }
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("idle");
        }
        AnimalInfo info = mainModels[id].GetComponent<AnimalInfo>();
        // onClickAnimtor needs this, so a model must be chosen here before any animator button
        // works.
        m_CurAnimation = info.m_Animation;
        if (info.m_Clip != null)
        {
            m_Audio.clip = info.m_Clip;
            // Both branches begin the newly assigned clip; a clip that is still playing is stopped
            // first.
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
        m_Audio.PlayOneShot(shotClip);
        // Old buttons are destroyed before the new ones are made; UnloadUnusedAssets then frees
        // assets that are no longer referenced.
        if (ButtonList.Count > 0)
        {
            foreach (GameObject go in ButtonList)
            {
                Destroy(go);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        // Animator buttons are only built for models whose entry named an animator asset.
        if (info.m_AnimalIntro != null && info.m_AnimalIntro.Length > 1)
        {
            var animatorAsset = m_AssetBundle.LoadAsset(info.m_AnimalIntro);
            var tmp = animatorAsset.ToString();
            print(tmp);
            CreatAnimatorButton(tmp);
        }
        var contentAsset = m_AssetBundle.LoadAsset(info.m_Content);
        var content = contentAsset.ToString();
        print(content);
        CreatContentButton(content);
    }
    /// <summary>
    /// Makes one button per entry, labelled with ButName and storing Content as the clip name,
    /// under btnAnimatorParent.
    /// </summary>
    void CreatAnimatorButton(string tmp)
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
                Button btn = tp.GetComponent<Button>();
                // tp is declared inside the loop, so each lambda captures its own button and
                // passes that button to the handler.
                btn.onClick.AddListener(() => { onClickAnimtor(tp); });
                tp.transform.Find("Text").GetComponent<Text>().text = animatorData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = animatorData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            // Width is 110 per button plus 30 per gap; 3 buttons give 330 + 60 = 390.
            btnAnimatorParent.GetComponent<RectTransform>().sizeDelta = new Vector2(animatorData.Count * 110 + (animatorData.Count - 1) * 30, 0);
        }
    }

    void onClickAnimtor(GameObject obj)
    {
        string tmp = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // Stops every coroutine this component runs, so any pending return to idle is dropped
        // before a new one starts.
        StopAllCoroutines();
        // m_CurAnimation sits on child 0, so its parent is the model root that carries AnimalInfo
        // and the AudioSource.
        if (m_CurAnimation.transform.parent.GetComponent<AnimalInfo>() != null)
        {
            m_CurAnimation.CrossFade(tmp);
            float clipLength = m_CurAnimation[tmp].length;
            float randomClipTime = clipLength * Random.Range(1, 3);
            if (m_CurAnimation.transform.parent.GetComponent<AnimalInfo>().m_ShotClip != null)
            {
                m_CurAnimation.transform.parent.GetComponent<AudioSource>().clip = m_CurAnimation.transform.parent.GetComponent<AnimalInfo>().m_ShotClip;
                m_CurAnimation.transform.parent.GetComponent<AudioSource>().Play();
            }
            wtCoroutine = StartCoroutine(OnWaitTimeOver(m_CurAnimation, randomClipTime, m_CurAnimation.transform.parent.GetComponent<AudioSource>()));
        }
    }
    //加载动物介绍ButtonList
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
                Button btn = tp.GetComponent<Button>();
                btn.onClick.AddListener(() => { onClick(tp); });
                tp.transform.Find("Text").GetComponent<Text>().text = textData[i]["ButName"].ToString();
                tp.GetComponent<AnimationClipName>().m_AnimationClipName = textData[i]["Content"].ToString();
                ButtonList.Add(tp);
            }
            // Height is 50 per button plus 30 per gap; 4 buttons give 200 + 90 = 290.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 + (textData.Count - 1) * 30);
        }
    }
    /// <summary>
    /// Restarts the top window tween from the start, shows the stored text, sizes rect to the
    /// text's preferred height and sets the scrollbar to value 1.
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
    /// 窗口关闭动画
    /// </summary>
    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }
    /// <summary>
    /// 播放模型叫声
    /// </summary>
    public void PlaySound()
    {
        // Plays the current clip only when nothing is playing; a clip already playing is not
        // restarted.
        if (m_Audio.clip != null)
        {
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
        }
    }
    /// <summary>
    /// 显示/隐藏标签
    /// </summary>
    public void OnModel()
    {
        // Switches child 1, the label, of the selected model between shown and hidden.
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
    /// <summary>
    /// 回主界面
    /// </summary>
    public void BackMain()
    {
        // A non-additive LoadScene switches scenes later in the frame, so the Unload below still
        // runs; passing true also unloads every object loaded from the bundle.
        StaticVaule.isPlay = false;
        SceneManager.LoadScene("Load");

        if (m_AssetBundle != null)
            m_AssetBundle.Unload(true);
    }
}
/// <summary>
/// Data for each model, filled in during loading: the names of its animator and content JSON
/// assets, the clip for m_Audio, the shot clip for its own AudioSource and the clip names used when
/// it is tapped.
/// </summary>
public class AnimalInfo : MonoBehaviour
{
    public Animation m_Animation;
    public string m_AnimalIntro;
    public string m_Content;
    public AudioClip m_Clip;
    public AudioClip m_ShotClip;
    public List<string> animationClipName = new List<string>();
}

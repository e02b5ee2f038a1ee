/*
 * Loads an asset bundle from the persistent data folder while the Vuforia camera is stopped, reads
 * its "info" JSON array and builds one animal model per entry, one every half second, under the
 * matching ModelParent slot. Each model carries an AnimalInfo, its animator and content JSON text,
 * its audio clips and its own AudioSource. When the last model is built, the camera restarts, the
 * loading page hides and the bundle is unloaded, so later UI work reads only the text stored on
 * the models. GetModelMssage selects a model by index, plays its intro sound and rebuilds the
 * action and content buttons. Taps and action buttons play a clip, then a timed coroutine returns
 * the model to "idle".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;
using System.IO;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 大班动物
/// </summary>
public class AnimalDown : MonoBehaviour
{
    public GameObject Boom;
    public Scrollbar m_Scrollbar;
    public RectTransform rect;
    public uTools.TweenPosition tp_TopWindows;//从下往上窗口动画
    private WWW www;
    private bool isDown;
    private AssetBundle m_AssetBundle;
    private JsonData data;
    //内容多个文件
    private JsonData textData;
    private JsonData animatorData;
    public GameObject btnAnimatorParent;
    public GameObject btnObj;//内容多个文件
    public GameObject btnParent;
    public Text dataText;
    private Animation m_CurAnimation;
    public AudioSource m_Audio;
    public AudioClip shotClip;
    public float modeSize = 1;
    /// <summary>
    /// Slot i holds the model built from info entry i, so the info array can have at most as many
    /// entries as this array has slots.
    /// </summary>
    public Transform[] ModelParent = new Transform[10];//多模型Arvuforia
    /// <summary>
    /// Filled in info order by WaitAndPrint, so index i here, ModelParent[i] and data[i] all
    /// describe the same animal.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();//所有AR集合
    public List<GameObject> ButtonList = new List<GameObject>();//按钮list
    public Transform arParentTrans;//ar
    public string fileName;//ab
    /// <summary>
    /// Set by ModelLost and GetModelMssage; OnModel toggles the model at this index.
    /// </summary>
    private int modelID;//记录模型ID
    /// <summary>
    /// Index of the next info entry to build; it carries progress between the chained WaitAndPrint
    /// runs and ends equal to data.Count.
    /// </summary>
    private int instanceID;//实例ID
    public GameObject Loading;//加载页面
    public Image loadingImage;
    public Text progressLabels;//进度条
    private AssetBundleCreateRequest bundleLoadRequest;
    private Coroutine wtCoroutine;
    /// <summary>
    /// Paired with the unsubscription in OnDisable and OnDestroy, so the tap handler is attached
    /// only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }
    #region 取消对事件的订阅
    void OnDisable()
    {
        UnsubscribeEvent();
    }
    void OnDestroy()
    {
        UnsubscribeEvent();
    }

    private void UnsubscribeEvent()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    #endregion
    /// <summary>
    /// Awake runs before Start, so the camera is already shut down while the bundle loads;
    /// Startload or WaitAndPrint starts it again.
    /// </summary>
    private void Awake()
    {
        Vuforia.CameraDevice.Instance.Stop();
        Vuforia.CameraDevice.Instance.Deinit();
    }
    private void Start()
    {
        StartCoroutine("Startload");
    }
    private void Update()
    {
        if (isDown)
        {
            // Progress runs from 0 to 1 and is shown as a percentage, for example 0.5 gives "50%";
            // isDown is only true while the request is pending.
            progressLabels.text = "数据加载中:" + (bundleLoadRequest.progress * 100).ToString() + "%";
        }
    }
    IEnumerator Startload()
    {
        bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
        isDown = true;
        yield return bundleLoadRequest;
        m_AssetBundle = bundleLoadRequest.assetBundle;//获取AssetBundle资源内容对象，使用资源之前一定要确保该对象存在
        // On failure the camera restarts and the loading page hides, so the scene stays usable
        // with no models.
        if (m_AssetBundle == null)//判断AssetBundle资源是否正确获取
        {
            Debug.Log("Failed to load AssetBundle!");
            isDown = false;
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            Loading.SetActive(false);
            yield break;
        }
        // The "info" text asset must be a JSON array whose entries hold name, contentjson,
        // animator, audio and shotaudio.
        var infoAsset = m_AssetBundle.LoadAsset("info");//读取info
        string intro = infoAsset.ToString();
        data = JsonMapper.ToObject(intro);
        progressLabels.text = "数据分解中:";
        // If info is not an array, no model is built and the loading page stays shown.
        if (data.IsArray)
        {
            //创建物体
            StartCoroutine("WaitAndPrint");
        }
        // Ends the percentage updates; the label keeps "数据分解中:" while models are built.
        isDown = false;
    }
    /// <summary>
    /// Builds the model for data[instanceID], then either finishes or waits 0.5 s and starts a
    /// fresh run of itself by name. With three entries, the models appear at 0, 0.5 and 1 s.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        // The prefab must have an Animation on child 0, and a child 1 that OnModel, ModelLost and
        // GetModelMssage switch on and off.
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.name = data[instanceID]["name"].ToString();
        tempobj.transform.parent = ModelParent[instanceID];
        tempobj.transform.localPosition = Vector3.zero;
        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        // With modeSize 2, each axis becomes 0.15 × 2 = 0.3.
        tempobj.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f) * modeSize;
        tempobj.AddComponent<AnimalInfo>();
        tempobj.GetComponent<AnimalInfo>().m_Animation = tempobj.transform.GetChild(0).GetComponent<Animation>();
        tempobj.GetComponent<AnimalInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // A value one character long or shorter is treated as "no animator".
        if (data[instanceID]["animator"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_AnimalIntro = data[instanceID]["animator"].ToString();
            var animatorAsset = m_AssetBundle.LoadAsset(data[instanceID]["animator"].ToString());
            string intro = animatorAsset.ToString();
            // The JSON text is kept on the model so GetModelMssage can build action buttons after
            // the bundle is unloaded.
            tempobj.AddComponent<animatorstr>().text = intro;
            animatorData = JsonMapper.ToObject(intro);
            if (animatorData.IsArray)
            {
                for (int a = 0; a < animatorData.Count; a++)
                {
                    // Each Content value is a clip name that a tap on the model can pick at
                    // random.
                    tempobj.GetComponent<AnimalInfo>().animationClipName.Add(animatorData[a]["Content"].ToString());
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
        // This load runs for every entry, so contentjson must name a text asset in the bundle; its
        // text feeds CreatContentButton.
        var contentAsset = m_AssetBundle.LoadAsset(tempobj.GetComponent<AnimalInfo>().m_Content);//加载json数据
        tempobj.AddComponent<textstr>().text = contentAsset.ToString();
        // Used by the tap handler and onClickAnimtor to play this model's shot clip.
        tempobj.AddComponent<AudioSource>();
        mainModels.Add(tempobj);
        instanceID++;
        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
        // Fill fraction after each model: with 4 entries, the third model gives 3 × 0.25 = 0.75.
        loadingImage.fillAmount = instanceID * (1 / (float)data.Count);
        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
            Vuforia.CameraDevice.Instance.Init(Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
            Vuforia.CameraDevice.Instance.Start();
            print("-------" + Vuforia.CameraDevice.Instance.IsActive());
            if (Loading.activeSelf)
            {
                Loading.SetActive(false);
            }
            // Unload(false) releases the bundle but keeps the models and clips already loaded from
            // it.
            m_AssetBundle.Unload(false);//卸载资源 将其销毁
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            // The new run starts while this one ends, so only one build step is pending at a time.
            StartCoroutine("WaitAndPrint");
        }
    }
    void ReadJson()
    {
        if (data.IsArray)
        {
            for (int i = 0; i < data.Count; i++)
            {
                //实例化模型一定要先从assetbundle里load出来
                GameObject obj = m_AssetBundle.LoadAsset(data[i]["name"].ToString()) as GameObject;
                GameObject tempobj = Instantiate(obj);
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
                    string intro = animatorAsset.ToString();
                    animatorData = JsonMapper.ToObject(intro);
                    if (animatorData.IsArray)
                    {
                        for (int a = 0; a < animatorData.Count; a++)
                        {
                            tempobj.GetComponent<AnimalInfo>().animationClipName.Add(animatorData[a]["Content"].ToString());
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
    /// <summary>
    /// Moves the chosen model under arParentTrans with zero position, unit scale and no rotation,
    /// after resetting that parent's rotation and scale. It then plays "idle" and makes child 1
    /// visible.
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
        //判断处理动画
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("idle");
        }
        if (mainModels[modelID] != null)
        {
            if (!mainModels[modelID].transform.GetChild(1).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(1).gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// A tap on the object named "24huoshan" spawns Boom at that object's child 0 and plays its
    /// shot clip through its own AudioSource and AnimalInfo. Any other picked collider must be a
    /// direct child of a model root that carries AnimalInfo.
    /// </summary>
    void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickedObject != null)
        {
            if (gesture.pickedObject.name == "24huoshan")
            {
                if (Boom != null)
                {
                    GameObject temp = Instantiate(Boom);
                    temp.transform.position = gesture.pickedObject.transform.GetChild(0).position;
                    gesture.pickedObject.GetComponent<AudioSource>().PlayOneShot(gesture.pickedObject.GetComponent<AnimalInfo>().m_ShotClip);
                }
            }
            else if (gesture.pickedObject.transform.parent.GetComponent<AnimalInfo>() != null)
            {
                AnimalInfo tempAnimalInfo = gesture.pickedObject.transform.parent.GetComponent<AnimalInfo>();
                if (tempAnimalInfo.animationClipName.Count > 0)
                {
                    // The integer overload excludes the upper bound, so any index from 0 to Count
                    // − 1 can be picked.
                    int index = UnityEngine.Random.Range(0, tempAnimalInfo.animationClipName.Count);
                    tempAnimalInfo.m_Animation.CrossFade(tempAnimalInfo.animationClipName[index]);
                    // Random.Range(1, 3) on ints returns 1 or 2: the clip plays once or twice.
                    float _time = tempAnimalInfo.m_Animation[tempAnimalInfo.animationClipName[index]].length * UnityEngine.Random.Range(1, 3);
                    // Stops any earlier return-to-idle coroutine so it cannot cut off the new
                    // action; the model loading goes on.
                    if (wtCoroutine != null)
                    {
                        StopCoroutine(wtCoroutine);
                    }
                    // The model's AudioSource is passed in so its shot sound stops when "idle"
                    // resumes.
                    wtCoroutine = StartCoroutine(OnWaitTimeOver(tempAnimalInfo.m_Animation, _time, tempAnimalInfo.GetComponent<AudioSource>()));
                    if (tempAnimalInfo.m_ShotClip != null)
                    {
                        tempAnimalInfo.GetComponent<AudioSource>().clip = tempAnimalInfo.m_ShotClip;
                        tempAnimalInfo.GetComponent<AudioSource>().Play();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Waits out the action length, then blends to "idle" and stops the given source. A 2 s clip
    /// with a multiplier of 2 returns to idle after 4 s.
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
    /// First returns each model that is not under its own ModelParent[i], such as one moved by
    /// ModelLost, with scale 0.15 × modeSize. Then it selects model id, shows child 1, plays idle
    /// and the intro sound, and rebuilds both button sets.
    /// </summary>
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
        if (mainModels[modelID] != null)
        {
            if (!mainModels[modelID].transform.GetChild(1).gameObject.activeSelf)
            {
                mainModels[modelID].transform.GetChild(1).gameObject.SetActive(true);
            }
        }
        if (mainModels[id].transform.GetChild(0).GetComponent<Animation>() != null)
        {
            mainModels[id].transform.GetChild(0).GetComponent<Animation>().CrossFade("idle");
        }
        AnimalInfo temp = mainModels[id].GetComponent<AnimalInfo>();
        // onClickAnimtor plays clips on this Animation, so a model must be selected here before an
        // action button is used.
        m_CurAnimation = temp.m_Animation;//把当前动画赋值
        if (temp.m_Clip != null)
        {
            m_Audio.clip = temp.m_Clip;
            if (!m_Audio.isPlaying)
            {
                m_Audio.Play();
            }
            else
            {
                // Stopping first makes a sound that is already playing restart from the beginning.
                m_Audio.Stop();
                m_Audio.Play();
            }
        }
        // PlayOneShot lays shotClip over the intro without replacing m_Audio.clip.
        m_Audio.PlayOneShot(shotClip);
        if (ButtonList.Count > 0)
        {
            // The action and content buttons of the last selection share this list and are
            // destroyed together.
            foreach (GameObject go in ButtonList)
            {
                Destroy(go);
            }
            ButtonList.Clear();
            Resources.UnloadUnusedAssets();
        }
        // With no animator name, WaitAndPrint added no animatorstr, so no action buttons are
        // built.
        if (temp.m_AnimalIntro != null && temp.m_AnimalIntro.Length > 1)
        {
            CreatAnimatorButton(mainModels[modelID].GetComponent<animatorstr>().text);
        }
        CreatContentButton(mainModels[modelID].GetComponent<textstr>().text);
    }

    /// <summary>
    /// Builds one button per entry under btnAnimatorParent, labelled with ButName and storing the
    /// Content clip name. temp is declared inside the loop, so each listener passes its own button.
    /// </summary>
    void CreatAnimatorButton(string tmp)
    {
        animatorData = JsonMapper.ToObject(tmp);
        if (animatorData.IsArray)
        {
            for (int a = 0; a < animatorData.Count; a++)
            {
                GameObject temp = Instantiate(btnObj);
                temp.name = "btn" + a;
                temp.transform.SetParent(btnAnimatorParent.transform);
                temp.transform.localScale = Vector3.one;
                Button tempButton = temp.GetComponent<Button>();
                tempButton.onClick.AddListener(() => { onClickAnimtor(temp); });
                temp.transform.Find("Text").GetComponent<Text>().text = animatorData[a]["ButName"].ToString();
                temp.GetComponent<AnimationClipName>().m_AnimationClipName = animatorData[a]["Content"].ToString();
                ButtonList.Add(temp);
            }
            // Width is 110 per button plus a 30 gap between buttons: 3 buttons give 330 + 60 =
            // 390.
            btnAnimatorParent.GetComponent<RectTransform>().sizeDelta = new Vector2(animatorData.Count * 110 + (animatorData.Count - 1) * 30, 0);
        }
    }
    /// <summary>
    /// Plays the clip name stored on the pressed button on the selected model, with its shot sound,
    /// and schedules the return to idle with the same one-or-two-repeat length as a tap.
    /// </summary>
    private void onClickAnimtor(GameObject obj)//动画切换模型动作
    {
        string m_animationClipName = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        StopAllCoroutines();//切换之前先停掉协程。不然会切到idle
        if (m_CurAnimation.transform.parent.GetComponent<AnimalInfo>() != null)
        {
            m_CurAnimation.CrossFade(m_animationClipName);
            float _time = m_CurAnimation[m_animationClipName].length * UnityEngine.Random.Range(1, 3);
            if (m_CurAnimation.transform.parent.GetComponent<AnimalInfo>().m_ShotClip != null)
            {
                m_CurAnimation.transform.parent.GetComponent<AudioSource>().clip = m_CurAnimation.transform.parent.GetComponent<AnimalInfo>().m_ShotClip;
                m_CurAnimation.transform.parent.GetComponent<AudioSource>().Play();
            }
            wtCoroutine = StartCoroutine(OnWaitTimeOver(m_CurAnimation, _time, m_CurAnimation.transform.parent.GetComponent<AudioSource>()));
        }
    }
    /// <summary>
    /// Builds the content buttons the same way under btnParent; here Content is the text that
    /// onClick shows.
    /// </summary>
    void CreatContentButton(string tmp)
    {
        textData = JsonMapper.ToObject(tmp);
        if (textData.IsArray)
        {
            for (int a = 0; a < textData.Count; a++)
            {
                GameObject temp = Instantiate(btnObj);
                temp.name = "btn" + a;
                temp.transform.SetParent(btnParent.transform);
                temp.transform.localScale = Vector3.one;
                Button tempButton = temp.GetComponent<Button>();
                tempButton.onClick.AddListener(() => { onClick(temp); });
                temp.transform.Find("Text").GetComponent<Text>().text = textData[a]["ButName"].ToString();
                temp.GetComponent<AnimationClipName>().m_AnimationClipName = textData[a]["Content"].ToString();
                ButtonList.Add(temp);
            }
            // Height is 50 per button plus a 30 gap: 4 buttons give 200 + 90 = 290.
            btnParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, textData.Count * 50 +
                (textData.Count - 1) * 30);//把他的大小调整为内部组建的大小
        }
    }

    private void onClick(GameObject obj)
    {
        Debug.Log(obj.GetComponent<AnimationClipName>().m_AnimationClipName);
        //动画调整
        tp_TopWindows.ResetToBeginning();
        tp_TopWindows.PlayForward();
        dataText.text = obj.GetComponent<AnimationClipName>().m_AnimationClipName;
        // Sizes the text area to the text's preferred height so the scroll range matches the
        // content.
        rect.sizeDelta = new Vector2(0, dataText.preferredHeight);
        m_Scrollbar.value = 1;
    }

    public void ButtonTopWindowsPlayReverse()
    {
        tp_TopWindows.PlayReverse();
        tp_TopWindows.ResetToBeginning();
    }
    /// <summary>
    /// Plays again only a clip that GetModelMssage has set and that is not already playing.
    /// </summary>
    public void PlaySound()
    {
        if (m_Audio.clip != null && !m_Audio.isPlaying)
        {
            m_Audio.Play();
        }
    }
    /// <summary>
    /// Switches child 1 of the selected model on or off.
    /// </summary>
    public void OnModel()//开关模型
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

    /// <summary>
    /// Clears StaticVaule.isPlay and loads the "Load" scene. Unload(true) also destroys the assets
    /// loaded from the bundle if it is still held.
    /// </summary>
    public void BackMain()
    {
        StaticVaule.isPlay = false;
        SceneManager.LoadScene("Load");
        if (m_AssetBundle != null)
        {
            m_AssetBundle.Unload(true);//卸载资源 将其销毁
        }
    }
}

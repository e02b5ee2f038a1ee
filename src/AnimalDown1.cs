/*
 * Loads a fixed asset bundle from StreamingAssets through WWW once loadStart is called, showing
 * progress while it downloads. It then reads the bundle's "info" JSON array and builds one model
 * per entry every half second, laid out on a grid instead of under per-model parents. The models
 * get AnimalInfo data, clips and an AudioSource, but no stored JSON text, and the bundle is not
 * unloaded. OnModel switches child 1 of the model at modelID; nothing in this class assigns
 * modelID, so it acts on mainModels[0].
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

/// <summary>
/// 小班动物方发
/// </summary>
public class AnimalDown1 : MonoBehaviour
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
    /// Index i is the model built from info entry i.
    /// </summary>
    public List<GameObject> mainModels = new List<GameObject>();//所有AR集合
    private int modelID;//记录模型ID
    private int instanceID;//实例ID
    public Text progressLabels;
    //换行用的(只用于小班)加入换行用的
    private int col;

    /// <summary>
    /// Public entry point; loading starts only when it is called.
    /// </summary>
    public void loadStart()
    {
        StartCoroutine("LoadAssetBundle");
    }
    private void Update()
    {
        if (isDown)
        {
            progressLabels.text = "数据加载中:" + (www.progress * 100).ToString() + "%";
        }
    }
    IEnumerator LoadAssetBundle()
    {
        // On Android the streaming assets path is already a jar:file:// URL.
        string filepath = (Application.platform == RuntimePlatform.Android ? "" : "file:///") + Application.streamingAssetsPath + "/yeshengdongwu.assetbundle";
        print(filepath);
        www = new WWW(filepath);
        isDown = true;
        yield return www;
        // On error the method stops, and no model is built.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
            yield break;
        }
        else
        {
            isDown = false;
            m_AssetBundle = www.assetBundle;//获取AssetBundle资源内容对象，使用资源之前一定要确保该对象存在
            var infoAsset = m_AssetBundle.LoadAsset("info");//读取info
            string intro = infoAsset.ToString();
            data = JsonMapper.ToObject(intro);
            progressLabels.text = "数据分解中:";
            // A non-array info builds nothing.
            if (data.IsArray)
            {
                //创建物体
                StartCoroutine("WaitAndPrint");
            }
        }
    }
    /// <summary>
    /// Builds one model for data[instanceID], then waits 0.5 s and starts itself again by name
    /// until every entry is built.
    /// </summary>
    IEnumerator WaitAndPrint()
    {
        GameObject obj = m_AssetBundle.LoadAsset(data[instanceID]["name"].ToString()) as GameObject;
        GameObject tempobj = Instantiate(obj);
        tempobj.name = data[instanceID]["name"].ToString();
        //加入换行用的(只用于小班)
        tempobj.transform.localPosition = new Vector3(instanceID % 10, 0, col);
        if (instanceID % 10 == 0)
        {
            col += 1;
        }

        tempobj.transform.localRotation = Quaternion.Euler(0, 0, 0);
        tempobj.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f) * modeSize;
        tempobj.AddComponent<AnimalInfo>();
        // The prefab must have an Animation on child 0 and a child 1 for OnModel.
        tempobj.GetComponent<AnimalInfo>().m_Animation = tempobj.transform.GetChild(0).GetComponent<Animation>();
        tempobj.GetComponent<AnimalInfo>().m_Content = data[instanceID]["contentjson"].ToString();
        // A value one character long or shorter is treated as "no animator".
        if (data[instanceID]["animator"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_AnimalIntro = data[instanceID]["animator"].ToString();
            var animatorAsset = m_AssetBundle.LoadAsset(data[instanceID]["animator"].ToString());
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
        if (data[instanceID]["audio"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_Clip = m_AssetBundle.LoadAsset(data[instanceID]["audio"].ToString()) as AudioClip;
        }
        if (data[instanceID]["shotaudio"].ToString().Length > 1)
        {
            tempobj.GetComponent<AnimalInfo>().m_ShotClip = m_AssetBundle.LoadAsset(data[instanceID]["shotaudio"].ToString()) as AudioClip;
        }
        // An own AudioSource per model, as in the larger scene.
        tempobj.AddComponent<AudioSource>();
        mainModels.Add(tempobj);
        instanceID++;
        Debug.Log("总共:" + data.Count + "--第" + instanceID + "-");
        if (instanceID == data.Count)
        {
            StopCoroutine("WaitAndPrint");
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine("WaitAndPrint");
        }
    }
    /// <summary>
    /// Switches child 1 of the model at modelID on or off.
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
}

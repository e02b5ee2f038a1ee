/*
 * Drives one download button: it shows whether a bundle file is already saved under
 * persistentDataPath, and on click either loads the target scene or downloads the file from a
 * per-platform URL and saves it. A shared counter, StaticVaule.downcount, limits how many
 * downloads run at once across all such buttons, while IsDownOK keeps one button from starting a
 * second download. Update mirrors download progress into the label while isDown is set. Once the
 * file is written, LocalExist refreshes the sprite and label.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AssetBundleLoad : MonoBehaviour
{
    public UILabel progressLabels;
    /// <summary>
    /// Current download request; Update reads it every frame while isDown is true.
    /// </summary>
    WWW www;


    private bool isDown; //是否下载

    public string urlAndroid, urlIOS;
    string url;

    public string sceneName, fileName;
    /// <summary>
    /// Set by LocalExist; true once the saved file is on disk, which makes the next click load the
    /// scene instead of downloading.
    /// </summary>
    bool isExist;

    public TweenAlpha tpalpha;
    /// <summary>
    /// Cleared when this button starts a download so repeated clicks do not start another; set back
    /// to true only when the download or the save fails.
    /// </summary>
    bool IsDownOK = true;

    void Start()
    {
        if (!progressLabels.gameObject.activeSelf)
        {
            progressLabels.gameObject.SetActive(true);
        }
        // Runs before url is chosen, since it only checks the local file and updates the UI.
        LocalExist();
        if (Application.platform == RuntimePlatform.Android)
        {
            url = urlAndroid;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            url = urlIOS;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            url = urlAndroid;
        }
        else
        {
            url = urlIOS;
        }
    }

    void Update()
    {
        if (isDown)
        {
            // For example, a progress of 0.42 shows as 42%.
            progressLabels.text = (www.progress * 100).ToString() + "%";
        }
    }

    void LocalExist()
    {
        // Same folder and name that CreateModelAndImageFile writes to, so a finished save turns
        // this check true.
        string temp = Path.Combine(Application.persistentDataPath, fileName);
        FileInfo filesOne = new FileInfo(temp);
        if (!filesOne.Exists)
        {
            GetComponent<UISprite>().spriteName = "book2";
            progressLabels.text = "未下载";
            isExist = false;
        }
        else
        {
            GetComponent<UISprite>().spriteName = "book1";
            progressLabels.text = "已下载";
            isExist = true;
        }
    }
    /// <summary>
    /// 使用WWW类（自动区分是首次下载还是从缓存里加载）
    /// </summary>
    void GetAssetBundleFromCacheOrDownload()
    {
        if (isExist)
        {
            progressLabels.text = "加载中";
            SceneManager.LoadScene(sceneName);
        }
        else
        {
            // A shared count above 2 means three downloads already hold a slot, so the tween plays
            // instead of starting another.
            if (StaticVaule.downcount > 2)
            {
                tpalpha.PlayForward();
            }
            else
            {
                if (IsDownOK)
                {
                    // Takes a shared slot before starting; CreateModelAndImageFile or the final
                    // block of DownloadAndSave gives it back.
                    StaticVaule.downcount++;
                    StartCoroutine(DownloadAndSave());
                    IsDownOK = false;
                }
            }
        }
    }

    public void LoadingScene()
    {
        GetAssetBundleFromCacheOrDownload();
    }

    IEnumerator DownloadAndSave()
    {
        www = new WWW(url);
        if (!progressLabels.gameObject.activeSelf)
        {
            progressLabels.gameObject.SetActive(true);
        }
        isDown = true;
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else if (www.assetBundle != null)
        {
            // Clearing isDown stops the progress display and also skips the give-back block below,
            // because the save step returns the slot itself.
            isDown = false;
            byte[] info = www.bytes;
            var count = info.Length;
            CreateModelAndImageFile(Application.persistentDataPath, fileName, info, count);
            Debug.Log("等待一针做本地读取");
            // Unload(true) also discards objects loaded from the bundle; only the saved bytes are
            // kept.
            www.assetBundle.Unload(true);
            // Waits one frame before the coroutine ends.
            yield return 1;
        }
        else
        {
            Debug.Log("No AssetBundle.");
        }
        // Still true only after a request error or when the response holds no bundle.
        if (isDown)
        {
            //没有下载到资源：归还下载名额，按钮可以再次下载
            isDown = false;
            IsDownOK = true;
            StaticVaule.downcount--;
            LocalExist();
        }
    }
    void CreateModelAndImageFile(string path, string name, byte[] info, int length)
    {
        Stream sw;
        // Any earlier copy is deleted first, so the new file is written from scratch.
        FileInfo t = new FileInfo(path + "/" + name);
        t.Delete();
        try
        {
            using (sw = t.Create())
            {
                sw.Write(info, 0, length);
            }
            // A successful save returns the shared slot and refreshes the label so the next click
            // loads the scene; IsDownOK stays false.
            StaticVaule.downcount--;
            LocalExist();
            Debug.Log("完成流文件保存OKOK");
        }
        catch (System.Exception e)
        {
            Debug.Log("失败");
            Debug.Log(e);
            //保存失败：归还下载名额，按钮可以再次下载
            IsDownOK = true;
            StaticVaule.downcount--;
        }

        // Logged after both the success path and the failure path.
        Debug.Log("完成流文件保存");
    }


    //从本地加载AssetBundle
    IEnumerator LoadFromLocal(string path, string name, int version)
    {
        Debug.Log("开始后本地读取");
        string filepath = "file:///" + path + "/" + name;
        Debug.Log(filepath);
        WWW localFile = new WWW(filepath);
        if (!progressLabels.gameObject.activeSelf)
        {
            progressLabels.gameObject.SetActive(true);
        }
        // Polls once per frame and writes the progress to the label until the request finishes.
        while (true)
        {
            progressLabels.text = (localFile.progress * 100).ToString() + "%";
            if (localFile.isDone == true)
            {
                break;
            }
            yield return 1;
        }

        yield return localFile;
        Debug.Log("开始给予资源" + localFile.error);
        if (localFile.isDone)
        {
            // The bundle is handed over through a shared static field before the scene named
            // sceneName loads.
            StaticVaule.staticAssetBundle = localFile.assetBundle;
            SceneManager.LoadScene(sceneName);
        }
    }
}

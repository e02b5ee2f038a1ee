/*
 * Checks the user's credentials against a remote service and shows the result in NGUI labels. At
 * startup it either shows the user info already stored in StaticVaule, resends credentials saved
 * in user.json, or first waits for a network connection. A successful reply caches the info, sets
 * StaticVaule.isActive and saves the credentials for the next launch. All messages go through
 * ScreenMessage, which reuses the single WarningObj.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.IO;

public class Post : MonoBehaviour
{
	public UILabel label_user;
	public UILabel label_pass;
	public GameObject[] buttons;
	public GameObject zbWindow;
	public GameObject WarningObj;
    public string appnameStr;

    /// <summary>
    /// Credentials from the latest SendUserInfo call, kept so SendPost can save them once the
    /// server accepts them; a second call made before the reply arrives overwrites them.
    /// </summary>
    private string tempUser;
    private string tempPass;
    private string tempinfo;

    public UILabel label_info;
    public TweenPosition tp_info;

    void Start()
    {
		foreach (GameObject button in buttons) {
			UIEventListener.Get(button).onClick = OnClick;			
		}

		if (!StaticVaule.isActive) {
			// Only LAN and carrier connections count as online; otherwise NetworkConent polls
			// until one of them appears.
			if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
				Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
				AutoSend ();
			} else {
				ScreenMessage ("请将设备链接到网络!");
				StartCoroutine ("NetworkConent");   
			}
		} else {
			onuserinfo ();
		}
    }

    void AutoSend()//读取本地保存的用户密码信息
    {
        string path = Application.persistentDataPath + "/user.json";
        // If the file is missing, or loading it returns null, the user is asked to verify manually
        // instead.
        if (File.Exists(path))
        {
            string xmlfile = LoadJson.LoadJsonFromFile("user.json");
            if (xmlfile != null)
            {
                // The saved JSON must have user and pass fields, as written by WriteStream.
                JsonData json = JsonMapper.ToObject(xmlfile);

                Debug.Log(json["user"].ToString());
                SendUserInfo(json["user"].ToString(), json["pass"].ToString());
            }
            else
            {
                ScreenMessage("请点击右上角进行正版验证!");   
            }
        }
        else
        {
            ScreenMessage("请点击右上角进行正版验证!");
        }
    }

    /// <summary>
    /// Checks once per second; while offline it starts a fresh copy of itself by name, and once
    /// online it stops and calls AutoSend.
    /// </summary>
    IEnumerator NetworkConent()
    {
        yield return new WaitForSeconds(1f);
        ScreenMessage("请将设备链接到网络!");
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            StartCoroutine("NetworkConent");   
        }
        else
        {
            StopCoroutine("NetworkConent");
            ScreenMessage("设备已经链接到网络!");
            AutoSend();
        }
    }

    void OnClick(GameObject button)
    {
		// Index 0 submits the typed credentials, 1 hides zbWindow and 2 shows it; any other index
		// does nothing.
		switch (button.GetComponent<id>().index) {
		case 0:
            SendUserInfo(label_user.text, label_pass.text);
			break;
		case 1:
			if(zbWindow.activeSelf)
			{
				zbWindow.SetActive(false);
			}
			break;
		case 2:
			if(!zbWindow.activeSelf)
			{
				zbWindow.SetActive(true);
			}
			break;
		}
    }

    void SendUserInfo(string _user, string _pass)
    {
        tempUser = _user;
        tempPass = _pass;

        WWWForm wForm = new WWWForm();
        wForm.AddField("user", _user);
        wForm.AddField("pass", _pass);
        StartCoroutine(SendPost("http://www.verify-server.example:8080/AppUser/VerifyUser",wForm));
    }
    void SendSystemInfo()
    {
        WWWForm wForm = new WWWForm();
        wForm.AddField("appname", appnameStr);

        // Any platform other than Android or iPhone is reported as Windows.
        if(Application.platform == RuntimePlatform.Android)
        {
            wForm.AddField("devicename", "Android");   
        }
        else if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            wForm.AddField("devicename", "IPhone");   
        }
        else
        {
            wForm.AddField("devicename", "Windows");
        }

        wForm.AddField("type", SystemInfo.deviceType.ToString());
        wForm.AddField("code", SystemInfo.deviceUniqueIdentifier);

        StartCoroutine(SendSystemPost("http://www.verify-server.example:8080/AppLog/InsertOrSum",wForm));
    }

    IEnumerator SendPost(string _url, WWWForm _wForm)
    {
        WWW postData = new WWW(_url,_wForm);
        yield return postData;
        // A network error is only logged, so the user sees no message and nothing is saved.
        if(postData.error != null)
        {
            Debug.Log(postData.error);
        }
        else
        {
            Debug.Log(postData.text);
            JsonData data = JsonMapper.ToObject(postData.text);
            // Lowercasing lets both True and true count as success; any other value shows the
            // server's message field.
            if(data["success"].ToString().ToLower() == "true")
            {
                ScreenMessage("验证通过!");
                if(zbWindow.activeSelf)
                {
					zbWindow.SetActive(false);
                }
                // The info is cached in StaticVaule, so a later Start with isActive set can show
                // it without contacting the server.
                if(data["info"] != null)
                {
                    StaticVaule.userinfo = data["info"].ToString();
                    onuserinfo ();
                }
                else
                {
                    label_info.text = "null";
                    tp_info.PlayReverse();
                }

                StaticVaule.isActive = true;//在这里进行判断是否已经点击激活录入用户密码成功，点击激活录入用户密码成功正常显示产品中的数据，若没有激活则提示用户信息页面
                JsonData saved = new JsonData();
                saved["user"] = tempUser;
                saved["pass"] = tempPass;
                string str = saved.ToJson();
                WriteStream(str);
            }
            else
            {
                ScreenMessage(data["message"].ToString());
            }
        }
        
    }

    void onuserinfo()
    {
        label_info.text = StaticVaule.userinfo;
        // Resetting first makes the info panel play in from its start position every time, even
        // when it is already shown.
        tp_info.ResetToBeginning();
        tp_info.PlayForward();
    }

    IEnumerator SendSystemPost(string _url, WWWForm _wForm)
    {
        WWW postData = new WWW(_url,_wForm);
        yield return postData;
        if(postData.error != null)
        {
            Debug.Log(postData.error);
        }
        else
        {
            Debug.Log(postData.text);
        }
    }

    void WriteStream(string str)
    {
        string path = Application.persistentDataPath + "/user.json";
        if(!File.Exists(path))
        {
            File.Create(path).Dispose();
        }
        // FileMode.Create truncates any existing file, so user.json holds just the latest
        // credentials as one JSON line.
        FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
        StreamWriter writer = new StreamWriter(stream);
        writer.WriteLine(str);
        writer.Close();
        stream.Close();
        stream.Dispose();
    }

    void ScreenMessage(string msg)
    {
        // Deactivating and then reactivating an already visible warning makes Unity call OnDisable
        // and OnEnable on its components again while the label text is replaced.
        if(!WarningObj.activeSelf)
        {
            WarningObj.SetActive(true);
            WarningObj.transform.GetChild(0).Find("Label").GetComponent<UILabel>().text = msg;
        }
        else
        {
            WarningObj.SetActive(false);
            WarningObj.transform.GetChild(0).Find("Label").GetComponent<UILabel>().text = msg;
            WarningObj.SetActive(true);
        }
    }
}

/*
 * Runs the same load-then-track flow for another set of models: the camera is stopped, the
 * bundle's info JSON list is built one model every half second under ModelParent slots at scale
 * 0.05, and the camera restarts once all are built. GetModelMssage returns every model to its
 * slot, cross-fades the recognised model into tiao, shows its child 1, plays narration and
 * rebuilds content buttons, recording the index in modelID for OnModel. ModelLost moves a model
 * onto arParentTrans and stops its animation; taps play gun with a random click sound. Models
 * reuse the PlantInfo component declared in PlantDown.cs.
 */
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 生活小物主程序
/// </summary>
public class ShengHuoDown : MonoBehaviour {

	/// <summary>
	/// One is picked at random and played as a one-shot on each tap of a model whose first child
	/// has an Animation.
	/// </summary>
	public AudioClip[] clickClips;

	private WWW www;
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
	/// Index of the next JSON entry WaitAndPrint builds, and the count built so far.
	/// </summary>
	int instanceID = 0; //识别物

	public GameObject Loading;  //载入界面

	public Image loadingImage;  //载入图片进度
	public Text progressLabels; //载入进度文字

	AssetBundleCreateRequest bundleLoadRequest; //异步请求

	void Start ()
	{
		// The camera stays off until loading fails or the last model is built.
		Vuforia.CameraDevice.Instance.Stop ();
		Vuforia.CameraDevice.Instance.Deinit ();

		StartCoroutine ("LoadAssetBundle");
	}

	void Update ()
	{
		if (isDown) {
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
		// On a missing bundle the camera restarts and the loading screen hides, leaving no models.
		if (m_AssetBundle == null) {
			Debug.Log ("Failed to load AssetBundle!");
			isDown = false;
			Vuforia.CameraDevice.Instance.Init (Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
			Vuforia.CameraDevice.Instance.Start ();
			Loading.SetActive (false);
			yield break;
		}
		// The info asset is a JSON array; each element gives name, audio and contentjson.
		Object infoAsset = m_AssetBundle.LoadAsset ("info");
		string intro = infoAsset.ToString ();
		data = JsonMapper.ToObject (intro);

		progressLabels.text = "数据分解中:";
		if (data.IsArray) {
			StartCoroutine ("WaitAndPrint");
		}
		isDown = false;
	}


	IEnumerator WaitAndPrint ()
	{
		GameObject obj = m_AssetBundle.LoadAsset (data [instanceID] ["name"].ToString ()) as GameObject;

		GameObject tempobj = Instantiate (obj);

		tempobj.transform.parent = ModelParent [instanceID];
		tempobj.transform.localPosition = Vector3.zero;
		tempobj.transform.localRotation = Quaternion.Euler (0, 0, 0);
		// Slot scale 0.05 matches the scale GetModelMssage restores.
		tempobj.transform.localScale = new Vector3 (0.05f, 0.05f, 0.05f);
		tempobj.AddComponent<PlantInfo> ();
		tempobj.GetComponent<PlantInfo> ().m_Content = data [instanceID] ["contentjson"].ToString ();

		// An audio name shorter than two characters leaves m_Clip null.
		if (data [instanceID] ["audio"].ToString ().Length > 1) {
			tempobj.GetComponent<PlantInfo> ().m_Clip = m_AssetBundle.LoadAsset (data [instanceID] ["audio"].ToString ()) as AudioClip;
		}
		Object contentAsset = m_AssetBundle.LoadAsset (tempobj.GetComponent<PlantInfo> ().m_Content);
		tempobj.AddComponent<textstr> ().text = contentAsset.ToString ();

		tempobj.AddComponent<AudioSource> ();

		mainModels.Add (tempobj);


		instanceID++;
		Debug.Log ("总共:" + data.Count + "--第" + instanceID + "-");
		// With 5 entries, after the second model 2 × 0.2 gives a fill of 0.4.
		loadingImage.fillAmount = instanceID * (1.0f / data.Count);
		if (instanceID == data.Count) {

			StopCoroutine ("WaitAndPrint");

			//			主程序打开vuforia引擎
			Vuforia.CameraDevice.Instance.Init (Vuforia.CameraDevice.CameraDirection.CAMERA_BACK);
			Vuforia.CameraDevice.Instance.Start ();
			if (Loading.activeSelf)
				Loading.SetActive (false);
			// Unload(false) keeps already loaded models and clips.
			m_AssetBundle.Unload (false);
		} else {
			yield return new WaitForSeconds (0.5f);
			// One model per run; a new coroutine builds the next.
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
		// Moves model id onto arParentTrans with an identity pose, stops its animation and audio
		// and puts its hierarchy on the model layer.
		if (arParentTrans != null) {
			arParentTrans.localRotation = Quaternion.Euler (Vector3.zero);
			arParentTrans.localScale = Vector3.one;
		}
		mainModels [id].transform.SetParent (arParentTrans);
		mainModels [id].transform.localPosition = Vector3.zero;
		mainModels [id].transform.localScale = Vector3.one;
		mainModels [id].transform.localRotation = Quaternion.Euler (Vector3.zero);

		#region 停止动作 重置动作
		// Needs an Animation on child 0; in both branches child 0 ends at local position zero.
		if (mainModels [id].transform.GetChild (0).GetComponent<Animation> ().isPlaying) {
			mainModels [id].transform.GetChild (0).GetComponent<Animation> ().Stop ();
			mainModels [id].transform.GetChild (0).localPosition = Vector3.zero;


		} else {
			if (mainModels [id].transform.GetChild (0).localPosition != Vector3.zero) {
				mainModels [id].transform.GetChild (0).localPosition = Vector3.zero;
			}
		}

		if (mainModels [id].GetComponent<AudioSource> () != null) {
			if (mainModels [id].GetComponent<AudioSource> ().isPlaying) {
				mainModels [id].GetComponent<AudioSource> ().Stop ();
			}
		}
		// GetComponentsInChildren includes the root, so the model itself changes layer too.
		foreach (Transform item in mainModels[id].transform.GetComponentsInChildren<Transform>()) {
			item.gameObject.layer = LayerMask.NameToLayer ("model");
		}
		#endregion
	}

	private void On_SimpleTap (Gesture gesture)
	{
		if (gesture.pickedObject != null) {

			Debug.Log (gesture.pickedObject.name);

			// Only tapped objects whose first child has an Animation react; it blends into the
			// clip named gun.
			if (gesture.pickedObject.transform.GetChild (0).GetComponent<Animation> () != null) {
				gesture.pickedObject.transform.GetChild (0).GetComponent<Animation> ().CrossFade ("gun");
				// Integer Range excludes the upper bound, so any index from 0 to clickClips.Length
				// − 1 can be chosen.
				m_Audio.PlayOneShot (clickClips [Random.Range (0, clickClips.Length)]);
			}
		}
	}

	/// <summary>
	/// Index of the model last passed to GetModelMssage; it stays 0 until the first call, and
	/// OnModel acts on it.
	/// </summary>
	int modelID;

	//摄像头识别到，给摄像头那里的ARModel 赋值
	public void GetModelMssage (int id)
	{
		//还原
		for (int a = 0; a < mainModels.Count; a++) {
			// A model moved by ModelLost goes back to its slot at 0.05 on the Default layer.
			if (mainModels [a].transform.parent != ModelParent [a]) {
				mainModels [a].transform.parent = ModelParent [a];
				mainModels [a].transform.localPosition = Vector3.zero;
				mainModels [a].transform.localRotation = Quaternion.Euler (Vector3.zero);
				mainModels [a].transform.localScale = new Vector3 (0.05f, 0.05f, 0.05f);
				foreach (Transform item in mainModels[a].transform.GetComponentsInChildren<Transform>()) {
					item.gameObject.layer = LayerMask.NameToLayer ("Default");
				}
			}
		}

		modelID = id;

		if (mainModels [modelID] != null) {
			// Both branches end blending into tiao; a playing clip is stopped first.
			if (mainModels [modelID].transform.GetChild (0).GetComponent<Animation> ().isPlaying) {
				mainModels [modelID].transform.GetChild (0).GetComponent<Animation> ().Stop ();
				mainModels [modelID].transform.GetChild (0).GetComponent<Animation> ().CrossFade ("tiao");
			} else {
				mainModels [modelID].transform.GetChild (0).GetComponent<Animation> ().CrossFade ("tiao");
			}

			// Child 1 is shown on each recognition; OnModel toggles it afterwards.
			if (!mainModels [modelID].transform.GetChild (1).gameObject.activeSelf) {
				mainModels [modelID].transform.GetChild (1).gameObject.SetActive (true);
			}
		}

        if (mainModels[id].GetComponent<AudioSource>() != null)
        {
            if (mainModels[id].GetComponent<AudioSource>().isPlaying)
            {
                mainModels[id].GetComponent<AudioSource>().Stop();
            }
        }

        PlantInfo plantInfo = mainModels[id].GetComponent<PlantInfo>();
		// A playing clip is stopped so narration restarts from the start.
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

		// Old buttons are removed so only this model's topics remain.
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
		// Expects a JSON array of objects with ButName and Content; other input builds no buttons.
		textData = JsonMapper.ToObject (tmp);

		if (textData.IsArray) {

			for (int a = 0; a < textData.Count; a++) {

				GameObject btnObj = Instantiate (this.btnObj);

				btnObj.name = "btn" + a;




				btnObj.transform.SetParent (btnParent.transform);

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

			// n buttons of 50 with n − 1 gaps of 30: 4 buttons give 200 + 90 = 290.
			btnParent.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, textData.Count * 50 + (textData.Count - 1) * 30);
		}
	}

	void onClick (GameObject obj)
	{
		Debug.Log (obj.GetComponent<AnimationClipName> ().m_AnimationClipName);

		// Rewinding first makes the slide replay from its start even when the window is already
		// open.
		tp_TopWindows.ResetToBeginning ();
		tp_TopWindows.PlayForward ();

		//赋值
		dataText.text = obj.GetComponent<AnimationClipName> ().m_AnimationClipName;

		//设置大小
		rect.sizeDelta = new Vector2 (0, dataText.preferredHeight);
		m_Scrollbar.value = 1;

	}


	public void ButtonTopWindowsPlayReverse ()
	{
		// Pairs with onClick, which also rewinds the tween before playing forward.
		tp_TopWindows.PlayReverse ();
		tp_TopWindows.ResetToBeginning ();
	}

	public void PlaySound ()
	{
		if (m_Audio.clip != null) {
			if (!m_Audio.isPlaying) {
				m_Audio.Play ();
			}
		}
	}

	public void OnModel ()
	{
		// Toggles child 1 of the model chosen by the last GetModelMssage call.
		Debug.Log (mainModels [modelID].transform.GetChild (1).gameObject.name);
		if (mainModels [modelID] != null) {
			if (mainModels [modelID].transform.GetChild (1).gameObject.activeSelf) {
				mainModels [modelID].transform.GetChild (1).gameObject.SetActive (false);
			} else {
				mainModels [modelID].transform.GetChild (1).gameObject.SetActive (true);
			}
		}
	}


	#region 返回按钮
	public void BackMain ()
	{
		// Unload(true) also destroys objects loaded from the bundle.
		StaticVaule.isPlay = false;
		SceneManager.LoadScene ("Load");
		if (m_AssetBundle != null) {
			m_AssetBundle.Unload (true);
		}
	}
	#endregion
}

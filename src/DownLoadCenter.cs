/*
 * Loads asset bundles, textures, audio clips and text through WWW and hands each result to the
 * callback that is assigned, CallBack for objects and CallBack_Text for text. LoadAsset serves a
 * bundle from the in-memory cache when its name was loaded before. Otherwise it starts a coroutine
 * that downloads url plus name, caches bundles, saves the data under persistentDataPath and
 * invokes the callback. A text download first empties persistentDataPath, so saved bundles do not
 * survive it. LoadAssetFromLocal reads saved files back under the same id-or-name file name.
 * Update mirrors the active request's progress into LoadProgress.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class DownLoadCenter : MonoBehaviour
{

	//定义委托
	public delegate void SetValueCallBack (Object obj);

	/// <summary>
	/// Receives every non-text result, including null when the type is unknown; it is invoked
	/// without a null check, so it must be assigned before loading.
	/// </summary>
	public SetValueCallBack CallBack;

	public delegate void SetValueCallBack_Text (string txt);
	
	public SetValueCallBack_Text CallBack_Text;

	/// <summary>
	/// Copied from the current request each frame while loadStart is set, and keeps its last value
	/// once a load finishes.
	/// </summary>
	public float LoadProgress;
	bool loadStart;
	/// <summary>
	/// Only one request is tracked; each new load replaces w, so LoadProgress follows the latest
	/// one. Each load reads its own request once it is done.
	/// </summary>
	WWW w;

	//ab包缓存池
	public ArrayList  _loadedBundle = new ArrayList ();
	/// <summary>
	/// Parallel to _loadedBundle, where each entry is a one-entry dictionary keyed by the same
	/// name, so a name found here lets the lookup below find its bundle.
	/// </summary>
	public ArrayList _loadedBundleName = new ArrayList();
	
	void Update ()
	{
		if (loadStart) {
			LoadProgress = w.progress;
			// Exact comparison: polling stops only when progress reaches exactly 1.
			if (LoadProgress == 1) {
				loadStart = false;
			}
		}
	}

	/// <summary>
	/// 加载资源
	/// </summary>
	public void LoadAsset (string url, string name, string type, string id = null, bool isUnloadNow = true)
	{
		// A cache hit calls CallBack synchronously before LoadAsset returns; every other type is
		// downloaded again on each call.
		if (type == "assetbundle" && _loadedBundleName.Contains (name)) {
			//读取缓存ab包
			for (int i = 0; i < _loadedBundle.Count; i++) {
				Dictionary<string, Object> a = _loadedBundle [i] as Dictionary<string, Object>;
				if (a.ContainsKey (name)) {
					AssetBundle ab = a [name] as AssetBundle;
					CallBack (ab);
					return;
				}
			}
			
		}
			
		//读取网络模型
		Debug.Log ("读取网络模型");
		// The name is appended to url directly, so url must end with its own separator.
		StartCoroutine (LoadAssetFromWWW (url + name, type, name, id, isUnloadNow));
	}
	
	/// <summary>
	/// 从本地文件中获取
	/// </summary>
	IEnumerator LoadAssetFromLocal (string path, string type, string name, string id, bool isUnloadNow)
	{
		
		string _name = name;
		if (id != null) {
				_name = id;
		}
		string filepath = "file://" + Application.persistentDataPath + "/" + _name;

		
		Debug.Log ("本地获取路径:" + filepath);
		WWW w = this.w = new WWW (filepath);
		loadStart = true;
		yield return w;
		
		// On failure only the error is logged and no callback fires.
		if (w.isDone && w.error == null) {
			Dictionary<string,Object> dic = new Dictionary<string,Object> ();
			Object obj = null;
			string txt = null;
			if (type == "assetbundle") {
				obj = w.assetBundle;
				dic.Add (name, obj);
				_loadedBundle.Add (dic);
				_loadedBundleName.Add(name);
			} else if (type == "texture") {
				obj = w.texture;
			} else if (type == "audio") {
				obj = w.audioClip;
			} else if (type == "text") {
				txt = w.text;
			} else {
				Debug.LogError ("资源加载类型错误:" + type);
			}
			
			//执行更新
			if (type == "text") {
				CallBack_Text (txt);
			} else {
				CallBack (obj);
			}
			if (isUnloadNow)
				Resources.UnloadUnusedAssets ();
		} else {
			Debug.LogError ("资源加载出错:" + w.error);
		}
		
	}

	
	/// <summary>
	/// 从WWW类中加载
	/// </summary>
	IEnumerator LoadAssetFromWWW (string url, string type, string name, string id, bool isUnloadNow)
	{
		Debug.Log (url);
		WWW w = this.w = new WWW (url);
		loadStart = true;
		yield return w;
		if (w.isDone && w.error == null) {
			Dictionary<string,Object> dic = new Dictionary<string,Object> ();
			Object obj = null;
			string txt = null;
			if (type == "assetbundle") {
				obj = w.assetBundle;
				dic.Add (name, obj);
				_loadedBundle.Add (dic);
				_loadedBundleName.Add (name);
			} else if (type == "texture") {
				obj = w.texture;
			} else if (type == "audio") {
				obj = w.audioClip;
			} else if (type == "text") {
				txt = w.text;
			} else {
				Debug.LogError ("资源加载类型错误:" + type);
			}
			//写入本地
			if (type == "text") {
				// Every file in persistentDataPath is deleted, including bundles saved by earlier
				// loads, before the new text file is written.
				string[] files = Directory.GetFiles (Application.persistentDataPath + "/");
				foreach (string file in files) {
					File.Delete (file);
				}
				// The callback runs before the text reaches disk.
				CallBack_Text (txt);
				CreateTextFile (Application.persistentDataPath + "/", name, txt);
			} else {
				byte[] bt = w.bytes;
				int byteLength = bt.Length;
				// id, when given, replaces name as the saved file name, which is the name
				// LoadAssetFromLocal reads back.
				string bundleName = name;
				if (id != null) {
					bundleName = id;
				}
				CreateFile (Application.persistentDataPath + "/" + bundleName, bt, byteLength);
				Debug.Log ("本地url:" + Application.persistentDataPath + "/" + bundleName);
				//执行更新
				CallBack (obj);
			}
			
			if (isUnloadNow)
				Resources.UnloadUnusedAssets ();
		} else {
			Debug.LogError ("资源加载出错:" + w.error);
		}
		
	}
	
	/// <summary>
	/// 创建文件
	/// </summary>
	void CreateFile (string path, byte[] info, int length)
	{
		Stream sw;
		FileInfo t = new FileInfo (path);
		// FileInfo.Delete does nothing when the file is missing, so the first save of a name also
		// works.
		t.Delete ();
		sw = t.Create ();
		sw.Write (info, 0, length);
		sw.Close ();
		sw.Dispose ();
	}

	/// <summary>
	///创建文本
	/// </summary>
	void CreateTextFile (string path, string name, string info)
	{
		StreamWriter sw;
		FileInfo t = new FileInfo (path + "/" + name);
		t.Delete ();
		sw = t.CreateText ();
		sw.WriteLine (info);
		
		sw.Close ();
		sw.Dispose ();
	}
}

/*
 * On click, fetches a remote bundle through Unity's versioned cache, instantiates its wolf prefab
 * and then unloads the bundle.
 */
using System.Collections;
using UnityEngine;

public class LoadAB : MonoBehaviour
{

    WWW www;
    private bool isDown; //是否下载  
    AssetBundle m_AssetBundle;

    public void ClickAnimal()
    {
        StartCoroutine("WT");
    }


    IEnumerator WT()
    {
        string url = "http://assets.example:8080/u3dtest/ABs/animal.assetbundle";
        // With version 3, a cached copy of the same version is reused instead of being downloaded
        // again.
        www = WWW.LoadFromCacheOrDownload(url, 3);
        isDown = true;
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            isDown = false;
            Debug.Log("ok");
            m_AssetBundle = www.assetBundle;

            GameObject obj = m_AssetBundle.LoadAsset("wolf") as GameObject;

            Instantiate(obj);
            // Unload(false) frees the bundle but keeps the instantiated wolf and its assets.
            m_AssetBundle.Unload(false);
        }
    }
}

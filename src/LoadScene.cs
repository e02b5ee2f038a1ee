/*
 * Loads the scene at build index 0 as soon as this object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class LoadScene : MonoBehaviour
{

    void Start()
    {
        SceneManager.LoadScene(0);
    }
}

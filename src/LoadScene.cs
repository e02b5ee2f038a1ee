using UnityEngine;
using UnityEngine.SceneManagement;


public class LoadScene : MonoBehaviour
{

    public LoadScene()
    {

    }

    void Start()
    {
        SceneManager.LoadScene(0);
    }
}

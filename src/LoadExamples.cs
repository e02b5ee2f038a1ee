/*
 * Loads the scene with the given name or path, replacing the open scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadExamples : MonoBehaviour
{
	public void LoadExample(string level)
	{
		SceneManager.LoadScene(level);
	}
}

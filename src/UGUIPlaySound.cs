/*
 * Adds a click handler in Start so each click of the Button on this object plays audioClip at the
 * set volume and pitch.
 */
using UnityEngine;
using UnityEngine.UI;
public class UGUIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(0f, 2f)]
    public float pitch = 1f;

    void Start()
    {
        Button btn = GetComponent<Button>();
        btn.onClick.AddListener(onClick);
    }
    void onClick()
    {
        NGUITools.PlaySound(audioClip, volume, pitch);
        Debug.Log("click!");
    }
}

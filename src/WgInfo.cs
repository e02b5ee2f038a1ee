/*
 * Per-model record of a content asset name and two audio clips.
 */
using UnityEngine;

public class WgInfo:MonoBehaviour{
    public string m_Content;
    public AudioClip m_Clip;
    public AudioClip m_ShotClip;
}

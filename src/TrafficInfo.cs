/*
 * Per-model data filled in by TrafficDown: a content asset name and two clips.
 */
using UnityEngine;

public class TrafficInfo : MonoBehaviour {

    public string m_Content;
    public AudioClip m_Clip;
    public AudioClip m_ShotClip;
}

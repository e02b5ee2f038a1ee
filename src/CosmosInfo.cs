/*
 * Holds one built model's content asset name, narration clip and tap sound.
 */
using UnityEngine;

public class CosmosInfo : MonoBehaviour {

    public string m_Content;
    public AudioClip m_Clip;
    public AudioClip m_ShotClip;
}

/*
 * Components that store a model's content asset name and clips, and a position and rotation pair.
 */
using UnityEngine;


public class SeaInfo : MonoBehaviour {

    public string m_Content;
    public AudioClip m_Clip;
    public AudioClip m_ShotClip;

}

public class PosRot : MonoBehaviour {
    public Vector3 m_pos;
    public Quaternion m_rot;
}

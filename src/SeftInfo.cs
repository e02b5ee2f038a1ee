using UnityEngine;

/// <summary>
/// Data store filled in by StartInfo.ReadJson for each instantiated model.
/// </summary>
public class SeftInfo : MonoBehaviour
{
    /// <summary>
    /// 这个模型身上Animation组件
    /// </summary>
    public Animation m_Animation;
    /// <summary>
    /// 这个模型身上动画按钮个显示内容的路径
    /// </summary>
    public string m_AnimalIntro;
    /// <summary>
    /// 这个模型身上字体介绍内容
    /// </summary>
    public string m_AnimalConent;
    /// <summary>
    /// 这个模型身上语音播报AudioClip
    /// </summary>
    public AudioClip m_AnimalClip;
    /// <summary>
    /// 这个模型叫声AudioClip
    /// </summary>
    public AudioClip m_ShoutClip;
}

using UnityEngine;

/// <summary>
/// Sits on the button prefab: the content text or the animation clip the button stands for.
/// </summary>
public class AnimationClipName : MonoBehaviour
{
    public string m_AnimationClipName;
}

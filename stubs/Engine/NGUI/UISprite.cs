// Stand-in for NGUI's UISprite: the sprite name the scripts set, kept for the host to read.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public string spriteName { get; set; }
}

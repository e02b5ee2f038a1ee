// Stand-in for NGUI's UILabel: the text the scripts set, kept for the host to read.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text { get; set; }
}

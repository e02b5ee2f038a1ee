// Stand-in for NGUI's UIEventListener: a per-object onClick delegate, called with the clicked object.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    // NGUI's UICamera sends OnClick to the object under the pointer; here the host or a test calls it.
    public void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }
}

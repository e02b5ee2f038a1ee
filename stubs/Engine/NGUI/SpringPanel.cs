// Stand-in for NGUI's SpringPanel: springs an object's localPosition to a target, then turns itself off.
using System;
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    // Frame-rate independent: each frame covers 1 - e^(-strength * deltaTime) of the distance left.
    void Update()
    {
        Vector3 pos = transform.localPosition;
        pos = pos + (target - pos) * (1f - MathF.Exp(-strength * Time.deltaTime));
        if (Vector3.Distance(pos, target) < 0.001f)
        {
            pos = target;
            enabled = false;
        }
        transform.localPosition = pos;
    }
}

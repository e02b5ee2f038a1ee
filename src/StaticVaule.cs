/*
 * Static fields keep their values for the whole run, across scene loads.
 */
using UnityEngine;

public static class StaticVaule
{
    public static bool isActive = false;
    public static string userinfo;

    public static AssetBundle staticAssetBundle;
    public static int downcount = 0;

    public static bool isPlay = true;
}

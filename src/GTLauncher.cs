/*
 * Reads the VRMode pref, where only a stored 1 counts as on.
 */
using UnityEngine;

public class GTLauncher
{
    /// <summary>
    /// 玩家的VR设置
    /// </summary>
    public static bool IsVRMode()
    {
        return PlayerPrefs.GetInt("VRMode") == 1;
    }
}

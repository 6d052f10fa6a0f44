/*
 * Gives the game's storage path and bundled-asset path from Application, and the asset bundle
 * folder name for each platform.
 */
using UnityEngine;

public class GTResourceManagerBase
{
    /// <summary>
    /// 资源存放目录(手机存储), 没有存储时为空
    /// </summary>
    public static string GetExtPath()
    {
        return Application.persistentDataPath;
    }

    public static string GetDataPath()
    {
        return Application.streamingAssetsPath;
    }

    public static string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            default:
                // Any platform other than Android and iPhone gets null, not a folder name.
                return null;
        }
    }
}

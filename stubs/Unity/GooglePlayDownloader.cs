// Stand-in for the Google Play expansion file (OBB) downloader plugin: the expansion folder and the main OBB
// path follow from the installed package; Google Play cannot be reached here, so FetchOBB only says so.
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static void InitService(string publicKey)
    {
        Console.WriteLine("GooglePlayDownloader: licence key " + publicKey);
    }

    public static string GetExpansionFilePath()
    {
        return string.IsNullOrEmpty(Application.persistentDataPath) ? null : Application.persistentDataPath + "/Android/obb/" + UnityPlayerActivity.packageName;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        string path = expansionFilePath + "/main." + UnityPlayerActivity.versionCode + "." + UnityPlayerActivity.packageName + ".obb";
        return expansionFilePath != null && File.Exists(path) ? path : null;
    }

    public static void FetchOBB()
    {
        Console.WriteLine("GooglePlayDownloader: Google Play cannot be reached here; the main OBB file must be put in place by hand");
    }
}

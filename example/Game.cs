// The engine's part of starting the game's first scene: packs the assets folder into an APK (as installing
// the app would), creates the scene's GameObject with GTLogoAndUpdater, runs frames at the target frame rate
// until a level loads or the app quits, and takes each typed line as a tap.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;

public static class Game
{
    public static string PackApk(string assets)
    {
        string apk = Path.Combine(Path.GetTempPath(), "gt_" + Guid.NewGuid().ToString("N") + ".apk");
        using (ZipArchive zip = ZipFile.Open(apk, ZipArchiveMode.Create))
        {
            foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
            {
                zip.CreateEntryFromFile(file, "assets/" + Path.GetRelativePath(assets, file).Replace('\\', '/'));
            }
        }
        return apk;
    }

    public static GameObject Start(string apk, string storage)
    {
        Application.dataPath = apk;
        Application.persistentDataPath = storage;
        Application.loadedLevelName = null;
        EngineLoop.ended = false;
        if (!string.IsNullOrEmpty(storage))
        {
            Directory.CreateDirectory(storage);
        }
        GameObject scene = new GameObject("GTLogoAndUpdater");
        scene.AddComponent<GTLogoAndUpdater>();
        return scene;
    }

    // a tap on the open native dialog's button, else on the widget that the line names, as NGUI sends it
    public static void Tap(GameObject scene, string line)
    {
        if (UnityPlayerActivity.dialogListener != null)
        {
            UnityPlayerActivity.TapDialog();
            return;
        }
        GameObject widget = scene.transform.Find(line.Trim()).gameObject;
        if (widget.activeInHierarchy)
        {
            widget.SendMessage("OnPress", true);
            widget.SendMessage("OnPress", false);
            widget.SendMessage("OnClick");
        }
    }

    // runs frames until done() or the scene ends; false when the time runs out first
    public static bool RunUntil(Func<bool> done, float seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && !EngineLoop.ended)
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            EngineLoop.Frame();
            Thread.Sleep(1000 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30));
        }
        return done();
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <assets folder> [storage folder]");
            return 1;
        }
        GameObject scene = Start(PackApk(args[0]), args.Length > 1 ? args[1] : string.Empty);
        ConcurrentQueue<string> taps = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                taps.Enqueue(line);
            }
        }) { IsBackground = true }.Start();
        RunUntil(() =>
        {
            string line;
            while (taps.TryDequeue(out line))
            {
                Tap(scene, line);
            }
            return false;
        }, float.MaxValue);
        return 0;
    }
}

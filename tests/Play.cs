/*
 * Wraps one run of the first scene for the tests. The constructor makes a fresh storage folder and
 * a sibling _served folder, writes res_version.txt unless given null, picks a free loopback port
 * and points the account and update hosts at it, resets the nation, language and licence statics,
 * and swaps Console.Out for a synchronized buffer that Printed reads. Tests then call Serve or
 * Listen to put a server on that port, Start to launch the scene, and Until, End, Tap and Label to
 * drive and inspect it. Dispose quits the engine, closes the servers, restores the console and
 * deletes the folders.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

// one run of the first scene as the example starts it, against a server on a port of its own, with what it prints
public sealed class Play : IDisposable
{
    /// <summary>
    /// Found once for all tests: FindAssets walks up from the build output folder until it reaches
    /// one that holds assets/InterAssetBundles.
    /// </summary>
    public static readonly string Assets = FindAssets();
    /// <summary>
    /// A new GUID for each Play gives each run its own storage folder; served sits beside it with
    /// the suffix _served.
    /// </summary>
    public readonly string storage = Path.Combine(Path.GetTempPath(), "gt_test_" + Guid.NewGuid().ToString("N"));
    public readonly string served;
    public readonly int port;
    public GameObject scene;
    private StringWriter m_output = new StringWriter();
    private TextWriter m_sync;
    private TextWriter m_console = Console.Out;
    private UpdateServer m_server;
    private HttpListener m_listener;

    public Play(string resVersion = "1.8.0")
    {
        served = storage + "_served";
        Directory.CreateDirectory(storage);
        Directory.CreateDirectory(served);
        // null leaves no res_version.txt at all, which the first extraction test relies on.
        if (resVersion != null)
        {
            File.WriteAllText(storage + "/res_version.txt", resVersion);
        }
        // Port 0 lets the system pick a free loopback port. The TcpListener is stopped at once so
        // that the HttpListener of Serve or Listen can bind the port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Both hosts point at the one port, so a single server answers both the res_update.php
        // request and the /master/GM/api/ calls.
        Hosts.accountServer = Hosts.updateServer = "localhost:" + port;
        Language.nation = Language.Nation.China;
        PlayerPrefs.DeleteKey("LanguageSelect");
        UnityPlayerActivity.lvlKey = null;
        // The scene and the server's request threads all write to the console. The synchronized
        // wrapper serializes their writes, and Printed locks the wrapper while it reads the
        // buffer.
        m_sync = TextWriter.Synchronized(m_output);
        Console.SetOut(m_sync);
    }

    public string Printed
    {
        get
        {
            // The buffer is never cleared, so text printed by an earlier Start in the same Play
            // still satisfies Until and Contains checks.
            lock (m_sync)
            {
                return m_output.ToString();
            }
        }
    }

    // the update server stand-in on the folder `served`
    public void Serve()
    {
        m_server = new UpdateServer(served, port);
        m_server.Start();
    }

    // a server of the test's own: reply answers each request
    public void Listen(Action<HttpListenerContext> reply)
    {
        m_listener = new HttpListener();
        m_listener.Prefixes.Add("http://localhost:" + port + "/");
        m_listener.Start();
        new Thread(() =>
        {
            try
            {
                // The loop ends when Dispose closes the listener and GetContext throws; that
                // exception is swallowed.
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    // Each request is answered on the thread pool, so reply can run for several
                    // requests at once.
                    ThreadPool.QueueUserWorkItem(_ => reply(context));
                }
            }
            catch (Exception)
            {
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// No status is set, so the response goes out with HttpListener's default 200.
    /// </summary>
    public static void Reply(HttpListenerContext context, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    public static void Zip(string path, params string[] namesAndTexts)
    {
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            // The array is read in pairs, and an odd count throws on the missing text.
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                {
                    writer.Write(namesAndTexts[i + 1]);
                }
            }
        }
    }

    public void Start(string apk = null, bool withStorage = true)
    {
        // With no apk given, one is packed from Assets; withStorage false passes an empty storage
        // path.
        scene = Game.Start(apk ?? Game.PackApk(Assets), withStorage ? storage : string.Empty);
    }

    public bool Until(string text, float seconds = 20)
    {
        return Game.RunUntil(() => Printed.Contains(text), seconds);
    }

    // runs the scene on to its end
    public string End(float seconds = 20)
    {
        // The condition is never true, so this runs for as long as Game.RunUntil allows within the
        // given seconds. The level name is read afterwards, and the tests expect "defenders" once
        // the scene has gone on to the game.
        Game.RunUntil(() => false, seconds);
        return Application.loadedLevelName;
    }

    public void Tap(string path = "Camera/update/dialog/button")
    {
        Game.Tap(scene, path);
    }

    public string Label(string path)
    {
        return scene.transform.Find(path).GetComponent<UILabel>().text;
    }

    public void Dispose()
    {
        // The engine is quit if the scene is still running, before the servers close; then the
        // console is restored and the file and both folders are deleted.
        if (!EngineLoop.ended)
        {
            Application.Quit();
        }
        if (m_server != null)
        {
            m_server.Stop();
        }
        if (m_listener != null)
        {
            m_listener.Close();
        }
        Console.SetOut(m_console);
        File.Delete(Application.dataPath);
        Directory.Delete(storage, true);
        Directory.Delete(served, true);
    }

    private static string FindAssets()
    {
        string dir = AppContext.BaseDirectory;
        // If no parent folder holds the assets folder, GetDirectoryName reaches null and
        // Path.Combine throws ArgumentNullException.
        while (!Directory.Exists(Path.Combine(dir, "assets", "InterAssetBundles")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return Path.Combine(dir, "assets");
    }
}

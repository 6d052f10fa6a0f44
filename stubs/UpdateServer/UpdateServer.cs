// Stand-in for the game's update and account server: serves a folder of resource packages
// (res_update.php, /packages/) and answers the account server's /master/GM/api/ calls.
// Every answer is computed from the folder and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class UpdateServer
{
    private static JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private string m_folder;
    private int m_port;
    private HttpListener m_listener;
    private HashSet<string> m_devices = new HashSet<string>();

    public UpdateServer(string folder, int port)
    {
        m_folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        m_port = port;
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/UpdateServer -- <folder> [port]");
            return 1;
        }
        int port = args.Length > 1 ? int.Parse(args[1]) : 18080;
        new UpdateServer(args[0], port).Start();
        Console.WriteLine("serving " + Path.GetFullPath(args[0]) + " on http://localhost:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    public void Start()
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:" + m_port + "/");
        listener.Start();
        m_listener = listener;
        new Thread(() => Listen(listener)) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        if (m_listener != null)
        {
            m_listener.Close();
            m_listener = null;
        }
    }

    private void Listen(HttpListener listener)
    {
        while (listener.IsListening)
        {
            try
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
            catch (Exception)
            {
                return;
            }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
        try
        {
            byte[] body = Answer(context.Request);
            context.Response.StatusCode = body == null ? 404 : 200;
            body = body ?? Encoding.UTF8.GetBytes("not found");
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine("answer to " + context.Request.RawUrl + " failed: " + e.Message);
            context.Response.Abort();
        }
    }

    private byte[] Answer(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        if (path == "/def/res_update.php")
        {
            return Encoding.UTF8.GetBytes(ResUpdate(request.QueryString["version"], request.Headers["Host"]));
        }
        if (path.StartsWith("/packages/"))
        {
            string file = Path.GetFullPath(Path.Combine(m_folder, Uri.UnescapeDataString(path.Substring("/packages/".Length))));
            return file.StartsWith(m_folder + Path.DirectorySeparatorChar) && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
        if (path == "/master/GM/api/loginstall")
        {
            lock (m_devices)
            {
                return Encoding.UTF8.GetBytes(m_devices.Add(request.QueryString["onlyid"] ?? string.Empty) ? "0" : "1");
            }
        }
        if (path == "/master/GM/api/getmessage")
        {
            string uid = request.QueryString["uid"];
            string file = Path.Combine(m_folder, "message_" + uid + ".txt");
            return ParseInt(uid) >= 0 && File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
        }
        return path.StartsWith("/master/GM/api/") ? Encoding.UTF8.GetBytes("0") : null;
    }

    private string ResUpdate(string version, string host)
    {
        int[] current = ParseVersion(version);
        if (current == null)
        {
            return new JsonObject { ["result"] = 1, ["error"] = "bad version " + version }.ToJsonString(s_json);
        }
        List<string> newer = new List<string>();
        foreach (string file in Directory.Exists(m_folder) ? Directory.GetFiles(m_folder, "*.zip") : new string[0])
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (ParseVersion(name) != null && Compare(ParseVersion(name), current) > 0)
            {
                newer.Add(name);
            }
        }
        newer.Sort((a, b) => Compare(ParseVersion(a), ParseVersion(b)));
        JsonObject packages = new JsonObject();
        foreach (string name in newer)
        {
            bool full = File.Exists(Path.Combine(m_folder, "full", name + ".zip"));
            JsonObject package = new JsonObject { ["version"] = name };
            AddFile(package, "update", name + ".zip", host);
            AddFile(package, "full", (full ? "full/" : string.Empty) + name + ".zip", host);
            packages[name] = package;
        }
        string program = Path.Combine(m_folder, "program.txt");
        JsonObject result = new JsonObject
        {
            ["result"] = 0,
            ["judge"] = 0,
            ["update"] = File.Exists(program) || newer.Count > 0,
            ["update_program"] = File.Exists(program),
            ["update_full"] = File.Exists(Path.Combine(m_folder, "full.txt")),
            ["update_packages"] = packages,
        };
        if (File.Exists(program))
        {
            result["url_program"] = File.ReadAllText(program).Trim();
        }
        string resources = Path.Combine(m_folder, "resources.json");
        if (File.Exists(resources))
        {
            result["resources"] = JsonNode.Parse(File.ReadAllText(resources));
        }
        return result.ToJsonString(s_json);
    }

    private void AddFile(JsonObject package, string kind, string relative, string host)
    {
        byte[] bytes = File.ReadAllBytes(Path.Combine(m_folder, relative));
        package["size_" + kind] = bytes.Length;
        package["md5_" + kind] = Convert.ToHexStringLower(MD5.HashData(bytes));
        package["url_" + kind] = "http://" + (host ?? "localhost:" + m_port) + "/packages/" + relative;
    }

    private static int[] ParseVersion(string text)
    {
        string[] parts = (text ?? string.Empty).Split('.');
        if (parts.Length != 3 || ParseInt(parts[0]) < 0 || ParseInt(parts[1]) < 0 || ParseInt(parts[2]) < 0)
        {
            return null;
        }
        return new int[] { ParseInt(parts[0]), ParseInt(parts[1]), ParseInt(parts[2]) };
    }

    private static int ParseInt(string text)
    {
        int value;
        return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value) ? value : -1;
    }

    private static int Compare(int[] a, int[] b)
    {
        return a[0] != b[0] ? a[0].CompareTo(b[0]) : a[1] != b[1] ? a[1].CompareTo(b[1]) : a[2].CompareTo(b[2]);
    }
}

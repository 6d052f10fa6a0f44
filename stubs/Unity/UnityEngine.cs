// Stand-in for the Unity engine (UnityEngine): only the members that the game's code calls, and a frame
// loop (EngineLoop) that the example and the tests drive. Scenes are not loaded: Transform.Find gives every
// path asked for, and GetComponent adds the component that a scene would have held when none is there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private List<Component> m_components = new List<Component>();
        private bool m_active = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy
        {
            get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            m_active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour)
            {
                // No Awake or OnEnable is called here, and the behaviour only waits for Start in
                // the next EngineLoop.Frame, whereas Unity calls Awake as soon as the component is
                // added.
                EngineLoop.s_behaviours.Add(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component, new()
        {
            T found = m_components.Find(c => c is T) as T;
            return found ?? AddComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        internal void Collect<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !m_active)
            {
                return;
            }
            foreach (Component c in m_components)
            {
                if (c is T)
                {
                    found.Add(c as T);
                }
            }
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        // what NGUI does with a touch: the message goes to every script on the widget that has the method
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no script answers is dropped silently, while Unity's SendMessage by
            // default logs an error for it.
            foreach (Component c in m_components.ToArray())
            {
                MethodInfo method = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(c, method.GetParameters().Length == 0 ? null : new object[] { value });
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component, new()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component, new()
        {
            T[] found = gameObject.GetComponentsInChildren<T>(false);
            // When no match is found, this adds a new component to this object, where Unity
            // returns null.
            return found.Length > 0 ? found[0] : gameObject.AddComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        internal List<Transform> m_children = new List<Transform>();

        // the widget's path below the scene's root object, as the example's taps name it
        internal string path
        {
            get { return parent == null ? string.Empty : (parent.parent == null ? gameObject.name : parent.path + "/" + gameObject.name); }
        }

        public Transform Find(string path)
        {
            Transform node = this;
            foreach (string part in path.Split('/'))
            {
                Transform child = node.m_children.Find(c => c.gameObject.name == part);
                if (child == null)
                {
                    child = new GameObject(part).transform;
                    child.parent = node;
                    node.m_children.Add(child);
                }
                node = child;
            }
            return node;
        }
    }

    public class Behaviour : Component
    {
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 1;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            m_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        // Start, Update and OnDestroy, called the way Unity calls them; a Start that returns IEnumerator runs as a coroutine
        internal void Message(string name)
        {
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                return;
            }
            try
            {
                IEnumerator routine = method.Invoke(this, null) as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal void Resume(bool endOfFrame)
        {
            foreach (Coroutine coroutine in m_coroutines.ToArray())
            {
                if (coroutine.Ready(endOfFrame))
                {
                    coroutine.Step();
                }
            }
            m_coroutines.RemoveAll(c => c.m_done);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private IEnumerator m_routine;
        private object m_wait;
        private int m_frame;
        private float m_since;
        internal bool m_done;

        internal Coroutine(IEnumerator routine)
        {
            m_routine = routine;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_done || endOfFrame != (m_wait is WaitForEndOfFrame))
            {
                return false;
            }
            if (m_wait is WaitForSeconds)
            {
                return Time.time - m_since >= (m_wait as WaitForSeconds).m_seconds;
            }
            if (m_wait is WWW)
            {
                return (m_wait as WWW).isDone;
            }
            if (m_wait is Coroutine)
            {
                return (m_wait as Coroutine).m_done;
            }
            return endOfFrame || Time.frameCount > m_frame;
        }

        // an exception ends the coroutine and is logged, as Unity does
        internal void Step()
        {
            try
            {
                m_done = !m_routine.MoveNext();
                m_wait = m_done ? null : m_routine.Current;
                m_frame = Time.frameCount;
                m_since = Time.time;
            }
            catch (Exception e)
            {
                m_done = true;
                Debug.LogError(e);
            }
        }
    }

    // the engine's player loop: one call is one frame
    public static class EngineLoop
    {
        internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        public static bool ended;

        public static void Frame()
        {
            Time.frameCount++;
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    behaviour.Message("Start");
                }
            }
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                // Start and Update reach every registered behaviour whether its object is active
                // or not, unlike Unity, which skips inactive objects.
                behaviour.Message("Update");
            }
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                behaviour.Resume(false);
            }
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                behaviour.Resume(true);
            }
        }

        // the scene ends: its objects are destroyed
        internal static void EndScene()
        {
            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            s_behaviours.Clear();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.m_coroutines.Clear();
                behaviour.Message("OnDestroy");
            }
            ended = true;
        }
    }

    public static class Time
    {
        private static Stopwatch s_clock = Stopwatch.StartNew();
        public static int frameCount;

        public static float time
        {
            // Real elapsed seconds, read afresh on each call, so the value moves within a frame,
            // unlike Unity's Time.time, which stays fixed for the frame and follows timeScale.
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        // the installed APK, and the phone's storage folder for the game (empty when there is none)
        public static string dataPath;
        public static string persistentDataPath;
        public static int targetFrameRate = -1;
        public static string loadedLevelName;

        public static string streamingAssetsPath
        {
            get { return "jar:file://" + dataPath + "!/assets"; }
        }

        public static RuntimePlatform platform
        {
            // Always Android here, whatever machine runs the code, where Unity reports the real
            // platform.
            get { return RuntimePlatform.Android; }
        }

        public static void LoadLevel(string name)
        {
            Console.WriteLine("Application.LoadLevel: " + name);
            loadedLevelName = name;
            // Nothing is loaded: the current behaviours are destroyed at once and EngineLoop
            // stops, whereas Unity goes on to load and run the named level.
            EngineLoop.EndScene();
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // Only ends the scene, with OnDestroy for each behaviour and then EngineLoop.ended;
            // the process keeps running, unlike Unity, which closes the player.
            EngineLoop.EndScene();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and are lost when the process ends, unlike Unity, which keeps
        /// them on the device.
        /// </summary>
        private static Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            s_values.Remove(key);
        }

        public static int GetInt(string key)
        {
            return HasKey(key) ? (int)s_values[key] : 0;
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        public static string GetString(string key)
        {
            return HasKey(key) ? (string)s_values[key] : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value;
        }
    }

    public static class Resources
    {
        // Resources/ beside the binaries
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length == 0)
            {
                return null;
            }
            // Whatever file matches, the result is an empty Texture2D named by the path, and any
            // type that Texture2D is not gives null, where Unity loads the real asset.
            Texture2D texture = new Texture2D(0, 0);
            texture.name = path;
            return texture as T;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 screen, where Unity reports the device's real size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    // this machine
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            // Gives the processor architecture name, where Unity gives the device model.
            get { return RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static int systemMemorySize
        {
            // Gives the memory the .NET GC may use, in MB, which can be less than the machine's
            // RAM that Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public static readonly Vector4 zero = new Vector4();

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
    }

    // nothing is drawn here
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
        }

        public void SetPixels(Color[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public class Font : Object
    {
    }

    public class TextAsset : Object
    {
        public byte[] bytes;

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    // an asset bundle is a folder of asset files: text files load as TextAsset, what cannot be built here (prefabs, fonts) as null
    public class AssetBundle : Object
    {
        internal Dictionary<string, byte[]> m_assets;

        public Object LoadAsset(string name)
        {
            byte[] data;
            if (!m_assets.TryGetValue(name, out data) || Array.IndexOf(new[] { ".txt", ".bytes", ".json", ".csv", ".xml" }, Path.GetExtension(name)) < 0)
            {
                return null;
            }
            TextAsset asset = new TextAsset();
            asset.name = name;
            asset.bytes = data;
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_assets.Clear();
        }
    }

    // http(s) GET on a thread, jar:file://<apk>!/<entry> read from the APK (a folder entry is an asset bundle), local files
    public class WWW
    {
        private static HttpClient s_http = new HttpClient();
        private volatile bool m_done;
        private byte[] m_bytes;
        private Dictionary<string, byte[]> m_bundle;
        private string m_error;

        public WWW(string url)
        {
            new Thread(() => Load(url)) { IsBackground = true }.Start();
        }

        public bool isDone
        {
            get { return m_done; }
        }

        public string error
        {
            get { return m_error; }
        }

        public string text
        {
            get { return m_bytes == null ? string.Empty : Encoding.UTF8.GetString(m_bytes); }
        }

        public AssetBundle assetBundle
        {
            get { return m_bundle == null ? null : new AssetBundle { m_assets = m_bundle }; }
        }

        public static string EscapeURL(string s)
        {
            // Spaces become %20 here, whereas Unity's EscapeURL writes a plus sign for a space.
            return Uri.EscapeDataString(s);
        }

        private void Load(string url)
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    HttpResponseMessage response = s_http.GetAsync(url).Result;
                    m_bytes = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                else if (url.StartsWith("jar:file://"))
                {
                    string[] parts = url.Substring("jar:file://".Length).Split("!/");
                    using (ZipArchive apk = ZipFile.OpenRead(parts[0]))
                    {
                        Dictionary<string, byte[]> bundle = new Dictionary<string, byte[]>();
                        foreach (ZipArchiveEntry entry in apk.Entries)
                        {
                            if (entry.FullName == parts[1] || entry.FullName.StartsWith(parts[1] + "/"))
                            {
                                MemoryStream data = new MemoryStream();
                                using (Stream input = entry.Open())
                                {
                                    input.CopyTo(data);
                                }
                                bundle[entry.FullName.Substring(Math.Min(entry.FullName.Length, parts[1].Length + 1))] = data.ToArray();
                            }
                        }
                        if (bundle.Count == 0)
                        {
                            m_error = "not found in the APK: " + parts[1];
                        }
                        else if (bundle.ContainsKey(string.Empty))
                        {
                            m_bytes = bundle[string.Empty];
                        }
                        else
                        {
                            m_bundle = bundle;
                        }
                    }
                }
                else
                {
                    m_bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
                }
            }
            catch (Exception e)
            {
                m_error = e.GetBaseException().Message;
            }
            m_done = true;
        }
    }
}

// Stand-in for Unity's Android bridge and the phone behind it: AndroidJavaObject, AndroidJavaClass and
// AndroidJavaProxy, with a stand-in activity (UnityPlayer.currentActivity) that answers the calls the game
// and its SDK wrappers make. The installed package is described by its static fields.
using System;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args)
        {
            object result = Invoke(methodName, args);
            return result == null ? default(T) : (T)result;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        protected virtual object Invoke(string methodName, object[] args)
        {
            return null;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        private string m_className;

        public AndroidJavaClass(string className)
        {
            m_className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            object value = m_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" ? UnityPlayerActivity.current : null;
            return (T)value;
        }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }

    public class UnityPlayerActivity : AndroidJavaObject
    {
        public static readonly UnityPlayerActivity current = new UnityPlayerActivity();
        public static string packageName = "com.gt.defenders";
        public static string versionName = "1.8.0";
        public static int versionCode = 180;
        public static string channel = "Sdk_default";
        // the Google Play licence key that the SDK's GetLVL gives: none unless a test sets one
        public static string lvlKey;
        // the native dialog on the screen, if any
        public static AndroidJavaProxy dialogListener;

        // a tap on the open dialog's button (DialogInterface.BUTTON_POSITIVE)
        public static void TapDialog()
        {
            AndroidJavaProxy listener = dialogListener;
            dialogListener = null;
            listener.GetType().GetMethod("onClick").Invoke(listener, new object[] { null, -1 });
        }

        protected override object Invoke(string methodName, object[] args)
        {
            Console.WriteLine("activity." + methodName + "(" + string.Join(", ", args) + ")");
            switch (methodName)
            {
                case "GetDeviceID":
                    return SystemInfo.deviceUniqueIdentifier;
                case "GetNetState":
                    return NetworkInterface.GetIsNetworkAvailable() ? 1 : 0;
                case "OpenDialog":
                    dialogListener = (AndroidJavaProxy)args[2];
                    return null;
                case "Exit":
                    Application.Quit();
                    return null;
                case "getChannel":
                    return channel;
                case "getGameVersion":
                case "appVersion":
                    return versionName;
                case "Dispatch":
                    return (string)args[0] == "GetLVL" ? lvlKey : null;
            }
            return null;
        }
    }
}

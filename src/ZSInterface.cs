/*
 * Forwards channel SDK queries and commands to the Android activity given to init by calling the
 * Java method of the same name on it, and passes back any answer. init must run first, because
 * every other member goes through s_activity, which is null until then, so a call before init
 * throws NullReferenceException. The string form of Dispatch returns the SDK's reply, while the
 * SdkFuncID form sends the enum member's name and drops any reply.
 */
using UnityEngine;

/// <summary>
/// 渠道SDK接口, 通过 activity 调用
/// </summary>
public class ZSInterface
{
    public enum SdkFuncID
    {
        Second_Site_Extract_Begin,
        Second_Site_Extract_End,
        Second_Site_Extract_Confirm,
        engine_program_force_quit
    }

    private static AndroidJavaObject s_activity;

    public static void init(AndroidJavaObject activity)
    {
        s_activity = activity;
    }

    public static string getChannel()
    {
        return s_activity.Call<string>("getChannel");
    }

    public static string getGameVersion()
    {
        return s_activity.Call<string>("getGameVersion");
    }

    public static string appVersion
    {
        get { return s_activity.Call<string>("appVersion"); }
    }

    public static string Dispatch(string func)
    {
        return s_activity.Call<string>("Dispatch", func);
    }

    public static void Dispatch(SdkFuncID id)
    {
        s_activity.Call("Dispatch", id.ToString());
    }

    public static string getIosIDFA()
    {
        return s_activity.Call<string>("getIosIDFA");
    }

    public static bool isIosObsaLiaAppStore()
    {
        return s_activity.Call<bool>("isIosObsaLiaAppStore");
    }

    public static void getGameNewVersion(string version)
    {
        s_activity.Call("getGameNewVersion", version);
    }
}

/// <summary>
/// Calls initAppsFlyer on the activity from GTLogoAndUpdater.GetAndroidActivity.
/// </summary>
public class AppFlyerInterface
{
    public static void init()
    {
        GTLogoAndUpdater.GetAndroidActivity().Call("initAppsFlyer");
    }
}

/// <summary>
/// Passes appKey, channel and sdkChannel to the activity's initTestin method.
/// </summary>
public class ZeroTestinInterface
{
    public static void Init(string appKey, string channel, string sdkChannel)
    {
        GTLogoAndUpdater.GetAndroidActivity().Call("initTestin", appKey, channel, sdkChannel);
    }
}

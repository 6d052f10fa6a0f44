/// <summary>
/// Only declares the screenMode enum, with normal, maxScreen and iPhoneX values.
/// </summary>
public class GTUIManagerBase
{
    public enum screenMode
    {
        normal,
        maxScreen,
        iPhoneX
    }
}

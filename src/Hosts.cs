/// <summary>
/// Holds the account, update and background server host:port strings, all set to the same local
/// address, plus an App Store package type that starts at Default, all as writable statics.
/// </summary>
public class Hosts
{
    public enum AppStorePackType
    {
        Default,
        One,
        Two
    }

    // 服务器地址: 本机, stubs/UpdateServer 在此监听
    public static string accountServer = "localhost:18080";
    public static string updateServer = "localhost:18080";
    public static string backGroundServer = "localhost:18080";
    public static AppStorePackType appstorePackType = AppStorePackType.Default;
}

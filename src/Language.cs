/// <summary>
/// Holds writable static locale settings: the channel, the nation (China at start) and the language
/// column name.
/// </summary>
public class Language
{
    public enum Nation
    {
        China,
        Malaysia,
        Africa
    }

    public static string channel = "android";
    public static Nation nation = Nation.China;
    /// <summary>
    /// Localization.txt 的语言列
    /// </summary>
    public static string languageName = "English";
}

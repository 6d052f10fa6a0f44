/*
 * Sends one player action to the account server as a fire-and-forget GET that carries the device
 * id and the action's values.
 */
using UnityEngine;

/// <summary>
/// 玩家行为统计
/// </summary>
public class UserActionUploader
{
    public enum Action
    {
        GameBegin,
        ExtractBegin,
        ExtractEnd,
        UpdateCheckBegin,
        UpdateCheckEnd,
        UpdateBegin,
        UpdateEnd
    }

    public static void uploadAction(Action action, string[] values)
    {
        // The values are joined with commas and escaped as one parameter, and null values send an
        // empty one.
        string url = "http://" + Hosts.accountServer + "/master/GM/api/logaction?action=" + action + "&onlyid=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier)
            + "&values=" + WWW.EscapeURL(values == null ? string.Empty : string.Join(",", values));
        new WWW(url);
    }
}

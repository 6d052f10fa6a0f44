/*
 * Keeps the resolution passed to SetDeviceResolution in a private static.
 */
using UnityEngine;

public class ScreenResolution
{
    private static Vector2 s_deviceResolution;

    public static void SetDeviceResolution(Vector2 resolution)
    {
        s_deviceResolution = resolution;
    }
}

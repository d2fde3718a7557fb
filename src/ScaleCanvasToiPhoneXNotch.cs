using UnityEngine;

/// <summary>
/// Tells whether the screen layout is set for the iPhone X notch, by the same device model check
/// that FightCameraController makes.
/// </summary>
public static class ScaleCanvasToiPhoneXNotch {

    public static bool NotchSet { get { return SystemInfo.deviceModel.Contains("iPhone10"); } }
}

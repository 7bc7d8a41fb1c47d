/// <summary>
/// Reports whether the device is rooted, using a device-info helper.
/// </summary>
public static class Integrity
{
    public static bool IsJailbroken()
    {
        return AJavaTools.DeviceInfo.IsDeviceRooted();
    }
}

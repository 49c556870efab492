/// <summary>
/// What the device can open. This machine has no Samsung Galaxy Store.
/// </summary>
public static class DeviceDetection
{
    public static bool CanOpenSamsungStore()
    {
        return false;
    }
}

/*
 * The kind of device a change event concerns; device interfaces are the only kind.
 */
namespace LibUsbDotNet.DeviceNotify
{
    public enum DeviceType
    {
        DeviceInterface
    }
}

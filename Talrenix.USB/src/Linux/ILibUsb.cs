/*
 * Binds libusb functions for hotplug watching. Underscore turns each PascalCase name into
 * snake_case after the prefix, so HandleEventsCompleted calls libusb_handle_events_completed.
 */
using System;
using AdvancedDLSupport;

namespace Talrenix.USB.Linux
{
    /// <summary>
    /// The libusb-1.0 exports the hotplug watcher calls (libusb_init, libusb_hotplug_register_callback, ...).
    /// </summary>
    [NativeSymbols(Prefix = "libusb_", Underscore = true)]
    internal interface ILibUsb
    {
        int Init(out IntPtr context);
        void Exit(IntPtr context);
        /// <summary>
        /// The callback delegate must stay referenced while it is registered, or the garbage
        /// collector can free it while native code still holds it.
        /// </summary>
        int HotplugRegisterCallback(IntPtr context, Native.LibUsbHotplugEvent events, Native.LibUsbHotplugFlag flags,
            int vendorId, int productId, int deviceClass, Native.LibUsbHotplugCallback callback, IntPtr userData, out IntPtr handle);
        void HotplugDeregisterCallback(IntPtr context, IntPtr handle);
        int HandleEventsCompleted(IntPtr context, IntPtr completed);
        byte GetBusNumber(IntPtr device);
        byte GetDeviceAddress(IntPtr device);
    }
}

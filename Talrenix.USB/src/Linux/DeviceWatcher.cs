/*
 * Reports USB arrivals and removals on Linux through libusb hotplug callbacks. Register creates a
 * libusb context and registers for the watcher's vendor and product IDs. ProcessEvents lets libusb
 * dispatch pending events, and Hotplug turns each event into a connection change keyed by bus and
 * address. Unregister removes the callback before releasing the context.
 */
using System;
using Talrenix.USB.Linux;

namespace Talrenix.USB.Linux
{
    class DeviceWatcher : USB.DeviceWatcher
    {
        /// <summary>
        /// Held in a field so the delegate stays reachable while libusb keeps its native pointer.
        /// </summary>
        private readonly Native.LibUsbHotplugCallback callback;

        private IntPtr context;
        private IntPtr handle;

        public DeviceWatcher(ushort vid, ushort pid) : base(vid, pid)
        {
            this.callback = Hotplug;
        }

        protected override void Register()
        {
            if (Native.LibUsb.Init(out context) != 0)
            {
                throw new Exception("libusb_init failed");
            }

            // NoFlags means devices already attached at registration are not reported; only later
            // arrivals and removals are.
            if (Native.LibUsb.HotplugRegisterCallback(
                context,
                Native.LibUsbHotplugEvent.DeviceArrived | Native.LibUsbHotplugEvent.DeviceLeft,
                Native.LibUsbHotplugFlag.NoFlags,
                vid, pid, Native.LIBUSB_HOTPLUG_MATCH_ANY,
                callback,
                IntPtr.Zero,
                out handle) != 0)
            {
                throw new Exception("libusb_hotplug_register_callback failed");
            }
        }

        protected override void Unregister()
        {
            if (handle != IntPtr.Zero)
            {
                Native.LibUsb.HotplugDeregisterCallback(context, handle);
                handle = IntPtr.Zero;
            }
            if (context != IntPtr.Zero)
            {
                Native.LibUsb.Exit(context);
                context = IntPtr.Zero;
            }
        }

        protected override void ProcessEvents()
        {
            Native.LibUsb.HandleEventsCompleted(context, IntPtr.Zero);
            System.Threading.Thread.Sleep(1000);
        }

        private int Hotplug(IntPtr context, IntPtr device, Native.LibUsbHotplugEvent events, IntPtr userData)
        {
            var busNum = Native.LibUsb.GetBusNumber(device);
            var deviceAddress = Native.LibUsb.GetDeviceAddress(device);

            // Uses two uppercase hex digits each for bus and address; for example, bus 1 and
            // address 12 give "010C".
            var id = $"{busNum:X02}{deviceAddress:X02}";

            if (events.HasFlag(Native.LibUsbHotplugEvent.DeviceArrived))
            {
                OnConnectionChanged(true, id);
            }
            else if (events.HasFlag(Native.LibUsbHotplugEvent.DeviceLeft))
            {
                OnConnectionChanged(false, id);
            }

            // Returning 0 keeps the callback registered with libusb.
            return 0;
        }
    }
}

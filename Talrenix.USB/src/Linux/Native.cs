/*
 * Binds the libusb-1.0 shared library on Linux through AdvancedDLSupport and holds the constants,
 * flag enums and callback signature used with its hotplug API.
 */
using System;
using System.Runtime.InteropServices;
using AdvancedDLSupport;

namespace Talrenix.USB.Linux
{
    static class Native
    {
        private static readonly string LIBUSB = "libusb-1.0.so.0";

        public const int LIBUSB_HOTPLUG_MATCH_ANY = -1;

        public delegate int LibUsbHotplugCallback(IntPtr context, IntPtr device, LibUsbHotplugEvent events, IntPtr userData);

        [Flags]
        public enum LibUsbHotplugEvent : uint
        {
            DeviceArrived = 1 << 0,
            DeviceLeft = 1 << 1
        }

        [Flags]
        public enum LibUsbHotplugFlag : uint
        {
            NoFlags = 0,
            Enumerate = 1 << 0,
        }

        public static ILibUsb LibUsb { get; }

        /// <summary>
        /// On any other OS the static constructor throws, so the first use of this class there
        /// fails with a TypeInitializationException wrapping PlatformNotSupportedException.
        /// </summary>
        static Native()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var builder = new NativeLibraryBuilder();

                LibUsb = builder.ActivateInterface<ILibUsb>(LIBUSB);
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }
    }
}

/*
 * Reports USB arrivals and removals on Windows by registering a hidden message window for device
 * interface notifications. Register creates the window and the registration, and ProcessEvents
 * pumps its messages. WM_DEVICECHANGE messages flow into OnDeviceChange, which filters on vendor
 * and product ID and reports the serial segment of the device path. Unregister releases the
 * registration before the window it targets.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Talrenix.USB.Windows
{
    class DeviceWatcher : USB.DeviceWatcher
    {
        private static readonly Guid USB_DEVICE_GUID = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        /// <summary>
        /// Group 3 is the text between the next two '#' after the IDs. For example,
        /// \\?\USB#VID_1234&amp;PID_ABCD#SN01#{...} gives 1234, ABCD and "SN01".
        /// </summary>
        private static readonly Regex devicePathRegex = new Regex("#VID_(.{4})&PID_(.{4}).*#(.*?)#", RegexOptions.IgnoreCase);

        private IntPtr notificationHandle;

        private MessageWindow window;

        public DeviceWatcher(ushort vid, ushort pid) : base(vid, pid)
        {
        }

        protected override void Register()
        {
            this.window = new MessageWindow($"{nameof(DeviceWatcher)}_{vid:X4}_{pid:X4}");
            this.window.MessageReceived += Window_MessageReceived;

            var deviceInterface = new Native.DEV_BROADCAST_DEVICEINTERFACE
            {
                dbch_size = Marshal.SizeOf(typeof(Native.DEV_BROADCAST_DEVICEINTERFACE)),
                dbch_devicetype = Native.DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = USB_DEVICE_GUID,
                dbcc_name = String.Empty
            };

            // The filter structure is copied into unmanaged memory because
            // RegisterDeviceNotification takes a pointer to it.
            var buffer = Marshal.AllocHGlobal(deviceInterface.dbch_size);
            Marshal.StructureToPtr(deviceInterface, buffer, true);

			this.notificationHandle = Native.User32.RegisterDeviceNotification(
				this.window.Handle, buffer, Native.DEVICE_NOTIFY_WINDOW_HANDLE);

            if (this.notificationHandle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        protected override void Unregister()
        {
            if (this.notificationHandle != IntPtr.Zero)
            {
                Native.User32.UnregisterDeviceNotification(this.notificationHandle);
                this.notificationHandle = IntPtr.Zero;
            }
            if (this.window != null)
            {
                this.window.Dispose();
                this.window = null;
            }
        }

        protected override void ProcessEvents()
        {
            // Sleeps a second only when ProcessMessages returns false and otherwise returns
            // immediately.
            if (!this.window.ProcessMessages())
            {
                Thread.Sleep(1000);
            }
        }

        private void Window_MessageReceived(int msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case Native.WM_DEVICECHANGE:
                    OnDeviceChange(wParam, lParam);
                    break;
            }
        }

        private void OnDeviceChange(IntPtr wParam, IntPtr lParam)
        {
            bool connected;

            // Only arrival and completed removal are handled; every other event code is ignored.
            switch (wParam.ToInt32())
            {
                case Native.DBT_DEVICEARRIVAL:
                    connected = true;
                    break;

                case Native.DBT_DEVICEREMOVECOMPLETE:
                    connected = false;
                    break;

                default:
                    return;
            }

            // The common header is read first because lParam can point at other broadcast kinds
            // with different layouts; only device interface broadcasts are read in full.
            var devBroadcastHeader = (Native.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(Native.DEV_BROADCAST_HDR));

            if (devBroadcastHeader.dbch_devicetype != Native.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            var deviceInterface = (Native.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(Native.DEV_BROADCAST_DEVICEINTERFACE));
            var match = devicePathRegex.Match(deviceInterface.dbcc_name);
            if (match.Success)
            {
                // A vid or pid of zero matches any value. The ID is uppercased, so a device
                // reports the same ID on arrival and removal whatever the case of its path.
                if (this.vid == 0 || this.vid == ushort.Parse(match.Groups[1].Value, NumberStyles.HexNumber))
                {
                    if (this.pid == 0 || this.pid == ushort.Parse(match.Groups[2].Value, NumberStyles.HexNumber))
                    {
                        OnConnectionChanged(connected, match.Groups[3].Value.ToUpperInvariant());
                    }
                }
            }
        }
    }
}

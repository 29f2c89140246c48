/*
 * Declares the Windows functions used to open devices, walk the SetupAPI device list and device
 * parents, and run a window that receives device notifications, together with the message loop
 * that window needs.
 */
using System;

namespace Talrenix.USB.Windows
{
    /// <summary>
    /// Kernel32 exports; names without A/W resolve to the wide form.
    /// </summary>
    internal interface IKernel32
    {
        /// <summary>
        /// On failure CreateFile returns INVALID_HANDLE_VALUE (-1), not zero.
        /// </summary>
        IntPtr CreateFile(string fileName, Native.FileAccess access, Native.FileShare share, IntPtr security, Native.FileMode mode, uint flags, IntPtr template);
        bool DeviceIoControl(IntPtr device, uint code, IntPtr inBuffer, int inSize, IntPtr outBuffer, int outSize, out int returned, IntPtr overlapped);
        bool CloseHandle(IntPtr handle);
        IntPtr GetModuleHandleW(string moduleName);
    }

    internal interface ISetupApi
    {
        IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr parent, Native.DIGCF flags);
        /// <summary>
        /// deviceInfo.cbSize must be set before the call; the call returns false once index passes
        /// the last device.
        /// </summary>
        bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int index, ref Native.SP_DEVINFO_DATA deviceInfo);
        /// <summary>
        /// Frees the set that SetupDiGetClassDevs returned.
        /// </summary>
        bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);
        int CM_Get_Device_ID(int devInst, IntPtr buffer, int length, int flags);
        int CM_Get_Parent(out int parent, int devInst, int flags);
    }

    internal interface IUser32
    {
        IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr filter, int flags);
        bool UnregisterDeviceNotification(IntPtr handle);
        /// <summary>
        /// The returned atom, 0 on failure, is what CreateWindowEx and UnregisterClass take as
        /// classAtom.
        /// </summary>
        ushort RegisterClassEx(ref Native.WNDCLASSEX wndClass);
        bool UnregisterClass(IntPtr classAtom, IntPtr instance);
        IntPtr CreateWindowEx(int exStyle, IntPtr classAtom, string windowName, int style, int x, int y, int width, int height,
            IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
        bool DestroyWindow(IntPtr window);
        IntPtr DefWindowProc(IntPtr window, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Returns nonzero when a message was retrieved; with remove set, that message is taken off
        /// the queue.
        /// </summary>
        int PeekMessage(out Native.MSG msg, IntPtr window, uint filterMin, uint filterMax, uint remove);
        bool TranslateMessage(ref Native.MSG msg);
        IntPtr DispatchMessage(ref Native.MSG msg);
    }
}

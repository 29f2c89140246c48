/*
 * Binds Kernel32, User32 and SetupApi on Windows through AdvancedDLSupport. It also declares the
 * Win32 constants, flag enums, structures and window procedure delegate used with those libraries.
 */
using System;
using System.Runtime.InteropServices;
using AdvancedDLSupport;

namespace Talrenix.USB.Windows
{
    static class Native
    {
        /// <summary>
        /// INVALID_HANDLE is the Win32 value that failed handle-creating calls return, and
        /// HWND_MESSAGE used as a parent makes a message-only window.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE = new IntPtr(-1);
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public const int MAX_STRING = 256;

        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0; // Listen for messages directed at the given window (IntPtr)
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;  // device interface class
        public const int WM_DEVICECHANGE = 0x0219;        // device change event 
        public const int DBT_DEVICEARRIVAL = 0x8000;      // system detected a new device        
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;      // device is gone      

        /// <summary>
        /// The Win32 error code for overlapped I/O that has started but not finished.
        /// </summary>
        public const int ERROR_IO_PENDING = 997;

        public static IKernel32 Kernel32 { get; }
        public static IUser32 User32 { get; }
        public static ISetupApi SetupApi { get; }

        /// <summary>
        /// On any OS other than Windows the static constructor throws, so the first use of this
        /// class fails with a TypeInitializationException.
        /// </summary>
        static Native()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var builder = new NativeLibraryBuilder();

                Kernel32 = builder.ActivateInterface<IKernel32>("Kernel32");
                User32 = builder.ActivateInterface<IUser32>("User32");
                SetupApi = builder.ActivateInterface<ISetupApi>("SetupApi");
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }

        /// <summary>
        /// Flags for selecting device information sets through SetupApi.
        /// </summary>
        [Flags]
		public enum DIGCF : uint
		{
            DEFAULT = 0x00000001,
            PRESENT = 0x00000002,
            ALLCLASSES = 0x00000004,
            PROFILE = 0x00000008,
            DEVICEINTERFACE = 0x00000010
		}

        /// <summary>
        /// FileAccess, FileFlags, FileMode and FileShare mirror the CreateFile parameters of the
        /// same kinds.
        /// </summary>
        [Flags]
        public enum FileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum FileFlags : uint
        {
            NORMAL = 0x00000080,
            OVERLAPPED = 0x40000000
        }

        public enum FileMode : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        [Flags]
        public enum FileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// Unicode layout with the device path inline as 256 characters. dbch_size must hold the
        /// marshalled size of this structure, as Register sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DEV_BROADCAST_DEVICEINTERFACE
		{
			public int dbch_size;
			public int dbch_devicetype;
			public int dbch_reserved;
			public Guid dbcc_classguid;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string dbcc_name;
		}

		/// <summary>
		/// The common prefix of every device broadcast, read first to learn dbch_devicetype before
		/// choosing the full layout.
		/// </summary>
		public struct DEV_BROADCAST_HDR
		{
			public uint dbch_size;
			public uint dbch_devicetype;
			public uint dbch_reserved;
		}

		public struct MSG
		{
			public IntPtr hwnd;
            public uint message;
            public UIntPtr wParam;
			public UIntPtr lParam;
			public uint time;
			public POINT pt;
            public uint lPrivate;
		}

		public struct POINT
		{
			public int x;
			public int y;
		}

		/// <summary>
		/// cbSize must be set to the structure's size before SetupApi calls fill it.
		/// </summary>
		public struct SP_DEVINFO_DATA
		{
			public int cbSize;
			public Guid ClassGuid;
			public int DevInst;
			public IntPtr Reserved;
		}

		public delegate IntPtr WNDPROC(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// lpfnWndProc is marshalled as a function pointer, so the delegate must stay reachable for
		/// as long as the window class is in use.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WNDCLASSEX
		{
			public int cbSize;
			public uint style;
			public WNDPROC lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
			public IntPtr hIconSm;
		}
    }
}

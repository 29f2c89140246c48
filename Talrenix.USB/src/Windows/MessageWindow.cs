/*
 * Creates a hidden message-only window (parent HWND_MESSAGE) with its own registered window class,
 * and raises MessageReceived for every message its window procedure receives before passing it to
 * default handling. Callers pump messages one at a time with ProcessMessages on the thread that
 * created the window. Dispose or the finalizer destroys the window and unregisters the class.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Talrenix.USB.Windows {

    internal class MessageWindow : IDisposable {

        public readonly IntPtr Handle;

        private bool disposed;
        private readonly IntPtr hInstance;
        private readonly IntPtr classAtom;
        /// <summary>
        /// Kept in a field so the delegate stays alive while the native class holds a pointer to
        /// it.
        /// </summary>
        private readonly Native.WNDPROC wndProc;

        public delegate void MessageHandler(int msg, IntPtr wParam, IntPtr lParam);

        public event MessageHandler MessageReceived;

        public MessageWindow(string className) {
            hInstance = Native.Kernel32.GetModuleHandleW(null);
            wndProc = WndProc;
            Native.WNDCLASSEX wndClass = new Native.WNDCLASSEX() {
                cbSize = Marshal.SizeOf<Native.WNDCLASSEX>(),
                lpfnWndProc = wndProc,
                hInstance = hInstance,
                lpszClassName = className
            };
            var atom = Native.User32.RegisterClassEx(ref wndClass);
            // RegisterClassEx returns zero on failure, for example when the class name is already
            // registered.
            if (atom == 0) { throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()); }
            classAtom = new IntPtr(atom);
            Handle = Native.User32.CreateWindowEx(0, classAtom, className, 0, 0, 0, 0, 0,
                    Native.HWND_MESSAGE, IntPtr.Zero, hInstance, IntPtr.Zero);
            if (Handle == IntPtr.Zero) { throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()); }
        }

        ~MessageWindow() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // The flag makes repeated Dispose calls, or a later finalizer run, do nothing.
            if (!disposed) {
                Native.User32.DestroyWindow(Handle);
                Native.User32.UnregisterClass(classAtom, hInstance);
                disposed = true;
            }
        }

        /// <summary>
        /// Subscribers see the message first, and the result always comes from DefWindowProc.
        /// </summary>
        public IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam) {
            MessageReceived?.Invoke(msg, wParam, lParam);
            return Native.User32.DefWindowProc(hWnd, msg, wParam, lParam);
        }

        public bool ProcessMessages() {
            try {
                // Does not block: with no waiting message this returns false immediately.
                if (Native.User32.PeekMessage(out Native.MSG msg, Handle, 0, 0, 1) > 0) {
                    Native.User32.TranslateMessage(ref msg);
                    Native.User32.DispatchMessage(ref msg);
                    return true;
                }
            } catch (ThreadAbortException) { } catch (Exception) { }
            return false;
        }

    }

}

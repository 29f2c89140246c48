/*
 * Watches for a USB device with a given vendor and product ID connecting or disconnecting, and
 * Create picks the Windows or Linux subclass. Adding a handler to ConnectionChanged starts a
 * background thread that calls Register, then calls ProcessEvents repeatedly while running, then
 * calls Unregister. Removing the last handler stops that thread. Subclasses report changes through
 * OnConnectionChanged. OnStart and OnStop are hooks that run on the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Talrenix.USB
{
    public abstract class DeviceWatcher : IDisposable
    {
        public delegate void ConnectionHandler(ushort vid, ushort pid, bool connected, string deviceId);

        private bool disposed_;
        private Thread thread_;
        private bool running_;
        protected readonly ushort vid;
        protected readonly ushort pid;

        protected abstract void Register();
        protected abstract void Unregister();
        protected abstract void ProcessEvents();

        public static DeviceWatcher Create(ushort vid, ushort pid)
        {
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new Windows.DeviceWatcher(vid, pid);
            if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return new Linux.DeviceWatcher(vid, pid);
            throw new PlatformNotSupportedException();
        }

        public event ConnectionHandler ConnectionChanged
        {
            add
            {
                connectionChanged_ += value;
                // Each add calls Start, but Start does nothing while already running, so every
                // subscriber shares one thread.
                Start();
            }
            remove
            {
                connectionChanged_ -= value;
                // Stop runs only once the last handler is removed and the invocation list becomes
                // null.
                if(connectionChanged_ == null)
                    Stop();
            }
        }

        private event ConnectionHandler connectionChanged_;

        public DeviceWatcher(ushort vid, ushort pid)
        {
            this.vid = vid;
            this.pid = pid;
        }

        ~DeviceWatcher()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(!disposed_)
            {
                if(disposing)
                    Stop();
                // Runs even from the finalizer, so Unregister can be called both here and at the
                // end of the watcher thread.
                Unregister();
                disposed_ = true;
            }
        }

        private void Start()
        {
            if(!running_)
            {
                running_ = true;
                OnStart();
                thread_ = new Thread(WatcherThread) { IsBackground = true };
                thread_.Start();
            }
        }

        private void Stop()
        {
            if(running_)
            {
                running_ = false;
                OnStop();
                // Waits at most one second; because the thread is a background thread, it cannot
                // keep the process alive.
                thread_.Join(1000);
                thread_ = null;
            }
        }

        private void WatcherThread()
        {
            Register();
            // The loop ends only after Stop clears running_ and the current ProcessEvents call
            // returns.
            while(running_)
                ProcessEvents();
            Unregister();
        }

        protected void OnConnectionChanged(bool connected, string deviceId)
        {
            // Handlers run on whatever thread calls this, normally the watcher thread; with no
            // subscribers nothing is invoked.
            connectionChanged_?.Invoke(vid, pid, connected, deviceId);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }
    }
}

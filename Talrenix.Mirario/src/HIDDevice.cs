/*
 * Talks to a HID-class USB device through HidSharp. Control and status travel as two-byte and
 * six-byte feature reports. Reboot starts an asynchronous task and returns immediately. Callers
 * then poll IsBootComplete, which reports the task's outcome. Open must come before Reboot, since
 * the reboot path writes through DeviceStream. Close and Dispose release only the stream, so Open
 * can reopen it later.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Talrenix.USB;
using HidSharp;

namespace Talrenix.Mirario
{
    public class HIDDevice: IHIDDevice
    {
        private readonly HidDevice DeviceHandle;        
        private HidStream DeviceStream;
        private Task<bool> RebootTask;
        /// <summary>
        /// The cast unwraps the nullable produced by ?., so a null handle throws here instead of
        /// yielding 0.
        /// </summary>
        public ushort VendorID => (ushort)DeviceHandle?.VendorID;        
        public ushort ProductID => (ushort)DeviceHandle?.ProductID;        
        public string SerialNumber => DeviceHandle?.GetSerialNumber();
        public string Description => DeviceHandle.GetProductName();
        public string InstanceID { get; internal set; }
        public string DeviceID => InstanceID;        
        public string PortName { get; internal set; }
        public int GenerationNumber { get { return 3; } }
        public bool IsUSB { get { return true; } }
        private bool isDisposed = false;

        /// <summary>
        /// Greedy match keeps the text from the last "COM" through its digits. For example,
        /// "\\.\COM7" becomes "COM7".
        /// </summary>
        Regex WindowsPortExtractRegex = new Regex(@".*(COM\d*)");

        public HIDDevice(HidDevice hidDevice)
        {
            DeviceHandle = hidDevice;
            PopulateDeviceInfo();
        }

        /// <summary>
        /// If no device matches, TryGetHidDevice leaves DeviceHandle null and PopulateDeviceInfo
        /// throws on DevicePath.
        /// </summary>
        public HIDDevice(ushort vendorID, ushort productID)
        {
            DeviceList.Local.TryGetHidDevice(out DeviceHandle, vendorID, productID);
            PopulateDeviceInfo();
        }

        private void PopulateDeviceInfo()
        {
            InstancePath instance = new InstancePath(DeviceHandle.DevicePath);
            InstanceID = instance.InstanceID;
                        
            // Port Names are not provided from HidSharp
            // https://github.com/IntergatedCircuits/HidSharp/issues/146
            // https://github.com/IntergatedCircuits/HidSharp/issues/62
            string hidSerialPort = DeviceHandle.GetSerialPorts().FirstOrDefault();
            // A null from FirstOrDefault passes through unchanged, so PortName is null when
            // HidSharp lists no serial port.
            PortName = CleanPortName(hidSerialPort);

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.WriteLine("Serial port mapping to HID Devices does not work on this operating system.");
            }
        }

        private string CleanPortName(string portName)
        {
            if (portName != null && portName.Contains("COM"))
            {
                return WindowsPortExtractRegex.Replace(portName, "$1");
            }
            return portName;
        }

        public void Open()
        {
            if (DeviceStream == null)
            {
                DeviceStream = DeviceHandle.Open();
            }
        }

        public void Close()
        {
            DisposeDeviceStream();            
        }

        public void Reboot(bool safeAndWait)
        {
            // A single flag picks both behaviours. A safe reboot always waits for the boot flag,
            // and that wait also clears the control lines afterwards.
            RebootTask = RebootAsync(safe: safeAndWait, wait: safeAndWait);
        }

        /// <summary>
        /// Returns false while the task is still running. It throws if the task finished with
        /// false. If the task faulted, reading Result throws an AggregateException instead.
        /// </summary>
        public bool IsBootComplete()
        {
            if(RebootTask?.IsCompleted == true)
            {
                if (!RebootTask.Result){
                    throw new Exception("Reboot failed");
                }                
                return true;
            }
            return false;
        }

        private async Task<bool> RebootAsync(bool safe = false, bool wait = false)
        {
            // This check is outside the try, so a closed or unopened stream faults the task rather
            // than returning false. The fault then surfaces from IsBootComplete.
            if (DeviceStream.CanWrite == false || DeviceStream.CanRead == false)
            {
                throw new Exception("Cannot access HidStream for rebooting");
            }

            try
            {
                if (safe)
                { 
                    RebootSafe();
                }                  
                else
                { 
                    await RebootNormalAsync();
                }
                    
                if (wait)
                {
                    return await(QueryForBoot());
                }
            }catch
            {
                return false;
            }

            return true;
        }

        private async Task<bool> QueryForBoot()
        {
            var sw = Stopwatch.StartNew();
            // Polls every 100 ms for up to 10 s. For example, if the flag appears at about 1.2 s,
            // the elapsed time after the final delay is about 1.3 s and the method returns true.
            // If the flag never appears, the total reaches at least 10.1 s and the method returns
            // false.
            while(sw.ElapsedMilliseconds < 10000)
            {
                await Task.Delay(100);
                STAT stat = QueryFeature(REPORT.Status);
                if (stat.HasFlag(STAT.Boot))
                    break;
            }

            //Get out of boot mode, and wait 
            SendFeature(REPORT.Control, 0);
            await Task.Delay(100); 

            if (sw.ElapsedMilliseconds >= 10100)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leaves Break asserted; nothing here returns the control lines to 0. Thread.Sleep blocks
        /// the calling thread for the reset pulse.
        /// </summary>
        private void RebootSafe(int waitTime = 75)
        {
            //Reset Hardware, arduino
            SendFeature(REPORT.Control, CTRL.SystemReset);

            Thread.Sleep(waitTime);

            //Set board to boot mode, silliconlabs
            SendFeature(REPORT.Control, CTRL.Break);            
        }

        /// <summary>
        /// Reboots Mirario by pulsing the system reset control
        /// </summary>
        private async Task RebootNormalAsync()
        {            
            SendFeature(REPORT.Control, CTRL.SystemReset);
            //from ADC system rev E datasheet
            await Task.Delay(100); // 100 millisecond here

            // Writing 0 clears every control bit, ending the reset pulse.
            SendFeature(REPORT.Control, 0);
            //from ADC system rev E datasheet
            await Task.Delay(100); // 100 millisecond here            
        }

        public void SendFeature(REPORT reportMask, CTRL controlMask)
        {
            // The report ID goes in byte 0 and the control bits in byte 1.
            byte[] buf = new byte[2];

            buf[0] = (byte)reportMask;                  //Report ID Mask byte must be first
            buf[1] = (byte)controlMask;                 //Control Mask byte

            DeviceStream.SetFeature(buf, 0, 2);
            try
            {
                // flush triggers "operation timed out, error", so wrap this in try/catch
                DeviceStream.Flush();
            }
            catch
            {

            }
        }

        public STAT QueryFeature(REPORT reportMask)
        {
            // Only byte 1, the status bits, is read back. The other returned bytes are ignored.
            byte[] buf = new byte[6];
            buf[0] = (byte)reportMask;
            DeviceStream.GetFeature(buf, 0, 6);

            return (STAT)buf[1];
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    DisposeDeviceStream();
                }                
                isDisposed = true;
            }
        }

        /// <summary>
        /// Nulling the field lets Open create a fresh stream after Close.
        /// </summary>
        private void DisposeDeviceStream()
        {
            if(DeviceStream != null)
            {
                DeviceStream.Dispose();
                DeviceStream = null;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Builds pipelines that program a device reached through an FTDI USB-serial chip and identified by
 * its serial number. ProgramFTDI writes the FTDI chip itself and then clears Info so the next open
 * looks the device up again. ProgramFirmware and ProgramConfiguration each open a serial
 * connection with OpenDevice, run their steps and close it with CloseDevice, and hand the context
 * to Cleanup on failure. Firmware goes through bootloader connect, erase, program and
 * jump-to-application steps. Configuration sends text commands one per line and requires "OK" back
 * for each.
 */
using Talrenix.CUP;
using Talrenix.Mirario.Programming;
using Talrenix.Pipelines;
using Talrenix.Serial;
using Talrenix.USB;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace ASX_Programming_Utility.Models
{
    public static class TEC
    {
        public static IPipeAction<TECContext> ProgramFTDI()
        {
            var program = new PipeAction<TECContext>("Program", (ref TECContext c, PipeProgress p) =>
            {
                using (new PipeProgressTimer(p, 2, 100))
                {
                    using (IFTDI ftdi = new Talrenix.USB.FTDI())
                    {
                        Talrenix.Mirario.Programming.FTDI.Program(c.Info, c.Upgrade.FTDI, c.SerialNumber, ftdi);
                    }
                }
                // Clearing Info makes the next OpenDevice enumerate again by serial number instead
                // of reusing this lookup.
                c.Info = null;
            });

            var pipeline = new Pipeline<TECContext>("FTDI");
            pipeline.Add(program);

            return pipeline;
        }

        public static IPipeAction<TECContext> ProgramFirmware()
        {
            var connect = new PipeAction<TECContext>("Connect", (ref TECContext c) => c.Device?.IsOpen ?? false, (ref TECContext c, PipeProgress p) =>
            {
                c.Device.Clear();
                c.Bootloader = new Talrenix.Mirario.Programming.Bootloader(c.Device);
                // On failure, the bootloader session is dropped and RESET is sent so the
                // application can start again. The step then throws.
                if (!c.Bootloader.Connect(115200))
                {
                    c.Bootloader.Disconnect();
                    // leave the bootloader - give application a chance to boot in
                    c.Device.WriteLine("");
                    c.Device.WriteLine("RESET");

                    throw new Exception("Connect failed");
                }
            }, 2);

            var unprotect = new PipeAction<TECContext>("Unprotect", (ref TECContext c, PipeProgress p) =>
            {
                if (!c.Bootloader.ReadUnprotect())
                {
                    throw new Exception("Read unprotect failed");
                }
                if (!c.Bootloader.WriteUnprotect())
                {
                    throw new Exception("Write unprotect failed");
                }
            }, 2);

            var erase = new PipeAction<TECContext>("Erase", (ref TECContext c, PipeProgress p) =>
            {
                using (new PipeProgressTimer(p, .666, 100))
                {
                    if (!c.Bootloader.Erase())
                    {
                        throw new Exception("Erase failed");
                    }
                }
            }, 30f);

            var program = new PipeAction<TECContext>("Program", (ref TECContext c, PipeProgress p) =>
            {
                if (!c.Bootloader.Program(c.Upgrade.MCU.Data, p))
                {
                    throw new Exception("Program failed");
                }
            }, 65f);

            var disconnect = new PipeAction<TECContext>("Disconnect", (ref TECContext c, PipeProgress p) =>
            {
                if (!c.Bootloader.Go())
                {
                    throw new Exception("Failed to jump to application");
                }
                // Waits one second after the jump before the bootloader is released and the device
                // is closed.
                Thread.Sleep(1000);
                c.Bootloader?.Dispose();
                c.Bootloader = null;
            }, 1);

            var pipeline = new Pipeline<TECContext>("Firmware", Cleanup);
            // Firmware opens the port unbuffered; configuration uses the buffered default.
            pipeline.Add(OpenDevice(false));
            pipeline.Add(connect);
            pipeline.Add(erase);
            pipeline.Add(program);
            pipeline.Add(disconnect);
            pipeline.Add(CloseDevice());

            return pipeline;
        }

        public static IPipeAction<TECContext> ProgramConfiguration()
        {
            var program = new PipeAction<TECContext>("Program", (ref TECContext c) => c.Device?.IsOpen ?? false, (ref TECContext c, PipeProgress p) =>
            {
                c.Device.Timeout = 5000;

                var commands = c.Upgrade.Configuration.Commands.Select(x => x.Raw).ToList();
                // The ID command goes first and is counted in the total, so three configuration
                // commands give a total of 4.
                commands.Insert(0, "ID_SET=1-" + c.SerialNumber);

                var total = commands.Count;
                var offset = 0;

                // Passing default as the token means this path never cancels between commands.
                SendCommands(c.Device, commands, p, total, ref offset, default);
            });

            var pipeline = new Pipeline<TECContext>("Configuration", Cleanup);
            pipeline.Add(OpenDevice());
            pipeline.Add(program);
            pipeline.Add(CloseDevice());

            return pipeline;
        }

        private static IPipeAction<TECContext> OpenDevice(bool buffered = true)
        {
            return new PipeAction<TECContext>("Open Device", (ref TECContext c, PipeProgress p) =>
            {
                // Any device left over from an earlier step is disposed before a new one is
                // opened. When Info is null, the device is first found by its serial number.
                c.Device?.Dispose();

                if (c.Info == null)
                {
                    using (IFTDI ftdi = new Talrenix.USB.FTDI())
                    {
                        c.Info = FindDevice(c.SerialNumber, ftdi);
                    }
                }
                c.Device = new FTDISerial(c.Info.Port, new Talrenix.USB.FTDI(), buffered);
                c.Device.Open();
            }, RetryPolicy.Retry, 2, 0);
        }

        private static IPipeAction<TECContext> CloseDevice()
        {
            return new PipeAction<TECContext>("Close Device", (ref TECContext c, PipeProgress p) =>
            {
                c.Device?.Dispose();
                c.Device = null;
            }, 0);
        }

        private static Talrenix.USB.FTDI.Info FindDevice(string serialNumber, IFTDI ftdi)
        {
            // If several devices share the serial number, the first one enumerated is used; if
            // none match, the step fails.
            var info = ftdi.Enumerate().Where(x => x.SerialNumber == serialNumber).FirstOrDefault();
            if (info == null)
            {
                throw new Exception("Device not found");
            }
            return info;
        }

        private static void Cleanup(ref TECContext c, Exception ex)
        {
            c.Cleanup();
        }

        /// <summary>
        /// Progress is reported with the value before the increment, so with a total of 4 the
        /// reports are 0, 25, 50 and 75. The 100 never comes from here. Because offset is passed by
        /// ref, the caller's counter keeps advancing across calls.
        /// </summary>
        private static void SendCommands(ISerialDevice device, List<string> commands, IProgress<double> progress, int total, ref int offset, CancellationToken token)
        {
            foreach (var command in commands)
            {
                token.ThrowIfCancellationRequested();
                SendCommand(device, command, token);
                progress.Report(offset++ * 100.0 / total);
            }
        }

        private static void SendCommand(ISerialDevice device, string command, CancellationToken token)
        {
            var response = string.Empty;
            var retry = false;

            // Any exception in the exchange gets one retry after 250 ms, and a second failure is
            // rethrown. A cancellation thrown inside the try is handled the same way.
            while (true)
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    device.Clear();
                    device.WriteLine(command);
                    device.Flush();
                    response = device.ReadLine();
                } catch
                {
                    if (retry)
                    {
                        throw;
                    }
                    retry = true;
                    Thread.Sleep(250);
                    continue;
                }
                break;
            }

            // The reply must be exactly "OK". Any other reply is not retried and fails with both
            // the command and the reply in the message.
            if (response != "OK")
            {
                throw new Exception(command + " => " + response);
            }
        }


    }
}

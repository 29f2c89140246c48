/*
 * Checks how USBDeviceManager groups FTDI interfaces into boards, and how Device drives a board
 * through a FakeFtdi. The enumeration tests hand the fake in through the IFTDI_GEN tag of a
 * DeviceContext. Without that tag no driver is expected, so nothing is found. The device test
 * opens the control interface, talks over an FTDISerial built on a second fake, and checks the
 * bit-mask writes that each kind of reboot makes.
 */
using System;
using System.Linq;
using Talrenix.Mirario;
using Talrenix.USB;
using Xunit;

namespace Talrenix.Tests
{
    public class MirarioTests
    {
        /// <summary>
        /// VID is fixed at 0x0403 and PID defaults to 0x6010. InstanceID is the device id followed
        /// by the interface number, so ("A1", 0) gives "A10".
        /// </summary>
        private static FTDI.Info Info(string deviceId, byte mi, string serial, string description, string port = "", ushort pid = 0x6010) =>
            new FTDI.Info { VID = 0x0403, PID = pid, DeviceID = deviceId, InstanceID = deviceId + mi, MI = mi, SerialNumber = serial, Description = description, Port = port };

        /// <summary>
        /// The tag holds a factory that returns the same fake each time, so every call lands in one
        /// Calls list.
        /// </summary>
        private static DeviceContext Context(FakeFtdi ftdi) =>
            new DeviceContext { Tags = { ["IFTDI_GEN"] = (Func<IFTDI>)(() => ftdi) } };

        [Fact]
        public void FtdiBoardsArePairsOfInterfacesOfOneDevice()
        {
            var ftdi = new FakeFtdi();
            // Only A1 should form a board: B1 has a single interface and C1 has a different PID.
            // A1's interfaces are listed with MI 1 first, so pairing cannot depend on list order.
            ftdi.Devices.AddRange(new[]
            {
                Info("A1", 1, "FT77B", "Mirario B", "COM4"),
                Info("A1", 0, "FT77A", "Mirario A", "COM3"),
                Info("B1", 0, "FT88A", "Single A"),
                Info("C1", 0, "FT99A", "Other A", pid: 0x6001),
                Info("C1", 1, "FT99B", "Other B", pid: 0x6001),
            });

            var board = (FTDIDevice)USBDeviceManager.EnumerateFTDI(Context(ftdi)).Single();
            // The expected board takes its InstanceID from interface 0 and its port from interface
            // 1. Its serial and description are the parts both interfaces share, and generation 2
            // is expected for this pair.
            Assert.Equal(("FT77", "Mirario", "COM4", "A10", "A1", 2), (board.SerialNumber, board.Description, board.PortName, board.InstanceID, board.DeviceID, board.GenerationNumber));

            var context = Context(ftdi);
            // The ID tag narrows enumeration to one device, which the fake records as its last
            // call.
            context.Tags["ID"] = "A1";
            Assert.Single(USBDeviceManager.EnumerateFTDI(context));
            Assert.Equal("Enumerate A1", ftdi.Calls.Last());
            Assert.Equal("A10", USBDeviceManager.GetFTDIDeviceFromID("A1", Context(ftdi)).InstanceID);
            // B1 has no second interface, so there is no board for that id.
            Assert.Null(USBDeviceManager.GetFTDIDeviceFromID("B1", Context(ftdi)));
        }

        [Fact]
        public void WithoutTheD2xxDriverNoFtdiBoardIsFound()
        {
            // This holds only while no other test has left a D2XX driver loaded in the shared FTDI
            // class.
            Assert.Null(USBDeviceManager.FTDIInstance);
            Assert.Empty(USBDeviceManager.EnumerateFTDI());
        }

        [Fact]
        public void DeviceTalksOverFtdiSerialAndRebootsThroughTheBitMask()
        {
            var control = new FakeFtdi();
            // The port fake answers "VER\r" and nothing else, so SendCommand is expected to add
            // the carriage return and strip it from the reply.
            var port = new FakeFtdi { Reply = command => command == "VER\r" ? "OK 1.0\r" : "?\r" };
            var board = new FTDIDevice(Info("A1", 0, "FT77A", "Mirario A"), Info("A1", 1, "FT77B", "Mirario B", "COM4"), control);
            using (var device = new Device(board, new FTDISerial(board.PortName, port)))
            {
                // Opening the board opens the control interface by its InstanceID and sets bit
                // mask 00 in reset mode, with 0 as the output.
                device.Open();
                Assert.Equal(new[] { "Open A10 False", "BitMask 00" }, control.Calls);
                Assert.Equal(Talrenix.USB.D2XX.BitMode.Reset, control.BitMode);
                Assert.Equal(new byte[] { 0 }, control.Output);

                Assert.Equal("OK 1.0", device.SendCommand("VER"));
                Assert.True(device.IsPowerOn);

                control.Calls.Clear();
                // The one queued input byte is the reading the bootloader reboot waits for. The
                // expected masks go 14 then 04, followed by a purge of the receive buffer.
                control.Input.Enqueue(0x20);
                device.RebootAndWait(500, bootloader: true);
                Assert.Equal(new[] { "BitMask 14", "BitMask 04", "Purge RX" }, control.Calls);

                control.Calls.Clear();
                // With no input queued, the normal reboot writes masks 10 then 00 and ends in
                // "Reboot failure".
                var e = Assert.Throws<Exception>(() => device.RebootAndWait(300));
                Assert.Equal("Reboot failure", e.Message);
                Assert.Equal(new[] { "BitMask 10", "BitMask 00" }, control.Calls.Take(2));
            }
        }
    }
}

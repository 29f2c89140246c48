/*
 * These tests open a Portal on a port path that doesn't exist and watch what HardwareComs reports
 * through its Messaging event. Each test builds its own Portal and subscribes a list to collect
 * the event arguments. They check the failure messages, the values the pump, balance and syringe
 * fall back to without a link, and the syringe's unit conversions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talrenix.Accessories.EventArgs;
using Talrenix.Portal.Communication;
using Xunit;

namespace Talrenix.Tests
{
    public class PortalTests
    {
        [Fact]
        public async Task OpenOnAMissingPortFailsAndNamesTheDevicesFromTheResources()
        {
            var portal = new Portal.Portal(Portal.Portal.AutosamplerModel.Any);
            var messages = new List<EventArgs>();
            portal.HardwareComs.Messaging += (s, e) => messages.Add(e);

            // Open returns a task of bool, and it is false here because the port can't be opened.
            Assert.False(await portal.Open("/dev/no-such-autosampler-port"));

            Assert.False(portal.IsPortOpen);
            // The first message raised is a status with Connected false and the text "Connection
            // Failed".
            var status = Assert.IsType<ConnectionStatusChangedEventArgs>(messages[0]);
            Assert.False(status.Connected);
            Assert.Equal("Connection Failed", status.StatusMessage);
            // Every device still has its DeviceId even though the open failed.
            Assert.Equal("Pump", portal.Pump.DeviceId);
            Assert.Equal("Gripper", portal.Gripper.DeviceId);
            Assert.Equal("Balance", portal.Balance.DeviceId);
            Assert.Equal("Vortexer", portal.Vortexer.DeviceId);
            Assert.Equal("FlexFluidics", portal.FlexFluidics.DeviceId);
        }

        [Fact]
        public void AnOddLengthKeyReplyIsReportedAsABadPair()
        {
            var portal = new Portal.Portal(Portal.Portal.AutosamplerModel.Any);
            var messages = new List<EventArgs>();
            portal.HardwareComs.Messaging += (s, e) => messages.Add(e);
            // StringToByteArray is private, so the test reaches it through reflection.
            var toBytes = typeof(HardwareComs).GetMethod("StringToByteArray", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // For the odd-length "0A1", only whole pairs are converted, giving the single byte
            // 0x0A. An UnlockMonitorEventArgs carrying the full string is also raised, and it is
            // the only message.
            Assert.Equal(new byte[] { 0x0A }, toBytes.Invoke(portal.HardwareComs, new object[] { "0A1" }));
            Assert.Equal("0A1", Assert.IsType<UnlockMonitorEventArgs>(Assert.Single(messages)).HexStringValue);
        }

        [Fact]
        public async Task PumpCommandOnALostLinkReportsAnError()
        {
            var portal = new Portal.Portal(Portal.Portal.AutosamplerModel.Any);
            await portal.Open("/dev/no-such-autosampler-port");
            var messages = new List<EventArgs>();
            // Subscribing after Open keeps the "Connection Failed" message out of the list, so
            // messages[0] comes from PumpOn.
            portal.HardwareComs.Messaging += (s, e) => messages.Add(e);

            await portal.Pump.PumpOn(1);

            // Sending on the lost link first raises a "Disconnected" status.
            var lost = Assert.IsType<ConnectionStatusChangedEventArgs>(messages[0]);
            Assert.Equal("Disconnected", lost.StatusMessage);
            var pump = Assert.Single(messages.FindAll(m => m is PumpMessageEventArgs)) as PumpMessageEventArgs;
            // The pump message still names the command text "PN", with the response "Coms have
            // been lost".
            Assert.Equal("PN", pump.CmdSent);
            Assert.Equal("Coms have been lost", pump.CmdResponse);
            // Without a link, the run-time hours query returns an empty collection.
            Assert.Empty(await portal.Pump.GetPumpBayRunTimeHours());
        }

        [Fact]
        public async Task BalanceAveragingOnALostLinkGivesUpWithTheFailureValue()
        {
            var portal = new Portal.Portal(Portal.Portal.AutosamplerModel.Any);
            await portal.Open("/dev/no-such-autosampler-port");

            // Running on a worker lets WhenAny limit the wait to 10 s, so the test fails there
            // instead of hanging if averaging never returns.
            var average = Task.Run(() => portal.Balance.Hypbrid_QueryAndGetAverage());
            Assert.Same(average, await Task.WhenAny(average, Task.Delay(10000)));
            // Averaging gives up and returns 9999.
            Assert.Equal(9999, await average);
        }

        [Fact]
        public async Task SyringeConvertsVolumesToStepsAndFlowToVelocity()
        {
            var portal = new Portal.Portal(Portal.Portal.AutosamplerModel.Any);
            await portal.Open("/dev/no-such-autosampler-port");
            var syringe = portal.Syringe;

            // The default syringe gives 960 steps per mL: 1 mL is 960 steps, and 25 mL is 25 × 960
            // = 24000.
            Assert.Equal("960", syringe.GetNumberOfStepsFromVolume(1m));
            Assert.Equal("24000", syringe.GetNumberOfStepsFromVolume(25m));
            Assert.Equal("20", syringe.GetSyringeVelocity(5m));
            // 15 equals 0.5 × 60 / 2. With a zero second argument the result is 0 rather than an
            // exception.
            Assert.Equal(15m, syringe.Convert_mLs_to_mLm(0.5m, 2m));
            Assert.Equal(0m, syringe.Convert_mLs_to_mLm(0.5m, 0m));

            syringe.BarrelVolume = 10;
            syringe.SyringeResolution = "48000";
            // A 10 mL barrel at 48000 steps gives 4800 steps per mL, so 0.5 mL is 2400 steps.
            Assert.Equal("2400", syringe.GetNumberOfStepsFromVolume(0.5m));
        }
    }
}

/*
 * These tests run the serial instrument driver with no port open. Wire joins a unit to its driver,
 * command timing table, viaticum array, comm handler and scaling. Send builds a command from user
 * tokens, and the tests read the text it would transmit. Reply writes a response onto that command
 * and runs its analysis, so the tests can check what the driver then stores, logs or raises. The
 * log list collects every line the driver logs and is shared by all the steps of one test.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Talrenix.Mirario;
using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00CommandSet;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.ExtensionsSpace;
using TALRENIX.Mirario.RS232Comm;
using TALRENIX.Mirario.segmentedVersionNo_Space;
using Xunit;
using CS = Talrenix.Mirario.CommandSet;

namespace Talrenix.Tests
{
    public class MirarioSerialTests
    {
        /// <summary>
        /// The driver's logger delegate adds lines here under a lock on the list. Tests search the
        /// list for error text and for the names of refused commands.
        /// </summary>
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with its own unit
        /// and an empty log.
        /// </summary>
        private readonly ASX_7000 asx = new ASX_7000();

        /// <summary>
        /// The driver as ASX_7000.Open joins it, on a venue that opens no port: commands are built,
        /// worded and queued, and nothing goes out.
        /// </summary>
        public MirarioSerialTests()
        {
            Wire(asx);
        }

        /// <summary>
        /// The driver constructor's result is discarded, but the next step reads unit.p7x00_DLL, so
        /// that constructor has to run first. The same CommHandler is then set on both the driver
        /// and the unit.
        /// </summary>
        private void Wire(ASX_7000 unit)
        {
            unit.cmdExecutionTimes = new CmdExpiration(unit);
            // The viaticum array is sized by viaticumLength, which gives
            // ViaticumRefusesTheIndexPastItsEnd its last valid index of viaticumLength - 1.
            unit.Viaticum = new object[unit.viaticumLength];
            new Talrenix.Mirario.ASX_7x00(new D2XX("none"), (s, e) => { lock (log) log.Add(s.ToString()); }, (s, a) => { }, null, null, null, null, unit);
            unit.p7x00_DLL.pComm = unit.pComm = new CommHandler(new D2XX("none"), CommHandler.connectedToDvc.ASX_7x00, unit);
            // The extents and position tests are checked against this scaling. A MAX reply of 1850
            // is stored as 185000, and a GETPOS value of 185500 is stored as 1855000.
            unit.Scaling = new PostFirmwareVerNo_1p2p4();
        }

        private InstCommand Send(params string[] tokens)
        {
            // The result is null when the driver refuses the tokens, and several tests assert on
            // that null.
            return InstCommand.processUserDesignatedCommand(asx, tokens, null);
        }

        /// <summary>
        /// The response has to be set before ResponseAnalysis runs, because the analysis reads it.
        /// </summary>
        private static void Reply(InstCommand cmd, string response)
        {
            cmd.ResponseAsReceived = response;
            cmd.ResponseAnalysis();
        }

        [Fact]
        public void CommandsGoOutUnderTheirWireNames()
        {
            // Lower-case input goes out upper-cased, and each command ends in a carriage return.
            // Parameter names become numbers: HW_Configuration goes out as 1 and erase as 1.
            Assert.Equal("VER\r", Send("ver").CommandAsTransmitted);
            Assert.Equal("HOMEX\r", Send("HOMEX").CommandAsTransmitted);
            Assert.Equal("WAIT-5\r", Send("WAIT", "5").CommandAsTransmitted);
            Assert.Equal("GETDEVICEPARAM=1\r", Send("GETDEVICEPARAM", "HW_Configuration").CommandAsTransmitted);
            Assert.Equal("ERRORDUMP-1\r", Send("ERRORDUMP", "erase").CommandAsTransmitted);
        }

        [Fact]
        public void CommandsTheInstrumentCannotTakeAreRefused()
        {
            Assert.Null(Send("HOMEW"));                  // no W axis
            Assert.Null(Send("GRP", "open"));            // no gripper or I/O card
            // An out-of-range WAIT still returns a command, but its transmit text is empty instead
            // of the command being null.
            Assert.Equal("", Send("WAIT", "10000").CommandAsTransmitted);   // beyond 9999 s: never queued
            Assert.Null(Send("NOSUCHCMD"));
            Assert.Contains(log, l => l.Contains("NOSUCHCMD"));
        }

        [Fact]
        public void CommandsOfTheCommandSetReachTheWireThroughTheDriver()
        {
            var custom = new CS.CustomCommand("GETDEVICEPARAM=7", new List<object>());
            var dump = new CS.ERRORDUMP("Retain");

            // Command-set objects reach the wire through their token arrays. ERRORDUMP with Retain
            // goes out as 0, where erase went out as 1.
            Assert.Equal("GETDEVICEPARAM=7\r", Send(custom.GetCommandStrings()).CommandAsTransmitted);
            Assert.Equal("ERRORDUMP-0\r", Send(dump.GetCommandStrings()).CommandAsTransmitted);
        }

        [Fact]
        public void InjectorValveCommandsOfTheCommandSetGoOut()
        {
            Assert.Equal("INJ_SET=2-1\r", Send(new CS.INJ_SET(2, 1).GetCommandStrings()).CommandAsTransmitted);
            Assert.Equal("INJ_GET=2\r", Send(new CS.INJ_GET(2).GetCommandStrings()).CommandAsTransmitted);

            // The valve's own reply is kept, and an error reply stays an error.
            var valve = Send("INJ_GET", "2");
            Reply(valve, "0\r");
            // An ordinary reply is returned unchanged, but after an error reply the same call
            // returns an empty string.
            Assert.Equal("0\r", valve.targetCompliant_Response_To_8K());
            Reply(valve, "Error:005\r");
            Assert.Equal("", valve.targetCompliant_Response_To_8K());
        }

        [Fact]
        public void VialPlaceAtCoordinatesWithinTheExtentsGoesOut()
        {
            // Because this MAX reply names a W axis, the unit takes four extents before VIALPLACE
            // is checked against them.
            Reply(Send("MAX"), "X=1850,Y=1265,Z=160,W=100\r");    // a W axis: the check takes all four extents

            Assert.Equal("VIALPLACE=1000-1000\r", Send("VIALPLACE", "1000", "1000").CommandAsTransmitted);
        }

        [Fact]
        public void A5x0StartsItsLineTestWithTheVersionQuery()
        {
            var asx5 = new ASX_5x0();
            Wire(asx5);

            // No link comes up, so the start-up waits for it while the line test's first launch is queued.
            new Thread(() => asx5.InitializeDevice()) { IsBackground = true }.Start();

            // SpinUntil gives up after 5000 ms and returns false, so the test fails instead of
            // hanging if nothing is queued.
            Assert.True(SpinWait.SpinUntil(() => asx5.pComm.BufferedCmdsCount > 0, 5000));
            // Peek reads the first queued command and leaves it in the queue.
            Assert.Equal("VER\r", ((InstCommand)asx5.pComm.transmissibles.Peek()).CommandAsTransmitted);
            // Lets the start-up go on instead of spinning for the rest of the run.
            typeof(CommHandler).GetField("COM_lnk_Estab", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(asx5.pComm, true);
        }

        [Fact]
        public void MoveToInjectorRunsUnderItsOwnWatchdogTime()
        {
            // PARK and MOV_INJ get the same watchdog delay, and VER gets a different one.
            Assert.Equal(asx.cmdExecutionTimes.timerExpirationDelayIn_MS("PARK"), asx.cmdExecutionTimes.timerExpirationDelayIn_MS("MOV_INJ"));
            Assert.NotEqual(asx.cmdExecutionTimes.timerExpirationDelayIn_MS("VER"), asx.cmdExecutionTimes.timerExpirationDelayIn_MS("MOV_INJ"));
        }

        [Fact]
        public void InjectorCountReplyOpensInjectorQueries()
        {
            Reply(Send("GETDEVICEPARAM", "injectorCount"), "3\r");

            Assert.Equal(3, asx.injectorCount);
            // After a count of 3, injector 4 is refused.
            Assert.Null(Send("GETDEVICEPARAM", "injectorPosition", "4"));
            var position = Send("GETDEVICEPARAM", "injectorPosition", "2");
            // injectorPosition goes out as parameter 8, followed by the injector index.
            Assert.Equal("GETDEVICEPARAM=8-2\r", position.CommandAsTransmitted);

            Reply(position, "1200,3400,560\r");
            // Reply values are multiplied by ten: 1200 becomes 12000 for X, and 560 becomes 5600
            // for Z.
            Assert.Equal(12000, asx.p7x00_DLL.instSpecific.injectorPortPosition.X);
            Assert.Equal(5600, asx.p7x00_DLL.instSpecific.injectorPortPosition.Z);
        }

        [Fact]
        public void ErrorRepliesAreDecodedAndMappedToReturnTypes()
        {
            Reply(Send("GETDEVICEPARAM", "HW_Configuration"), "Error=34\r");
            Reply(Send("GETPOS"), "Error:002\r");

            // An "Error=34" reply is decoded through internalError and an "Error:002" reply
            // through OEM_Error. Each logged line starts with the command's name.
            Assert.Contains(log, l => l.Contains("GETDVCPARAM error") && l.Contains(common.internalError(34)));
            Assert.Contains(log, l => l.Contains("GETPOS error") && l.Contains(common.OEM_Error(2)) && l.Contains("X-axis out of range"));
            Assert.Equal(returnTypes.illegal_cmd, common.ToReturnType("Error:005 Illegal command\r"));
            Assert.Equal(returnTypes.no_error, common.ToReturnType(ASX_7000.StdOKResponse));
        }

        [Fact]
        public void PositionReplyIsStoredAndReportedToTheSubscriber()
        {
            string[] reported = null;
            var done = new ManualResetEventSlim();
            // The handler signals done because the event may arrive after Reply returns; the test
            // then waits up to 5 s.
            asx.p7x00_DLL.events.positionReportEvent = (s, x) => { reported = x; done.Set(); };

            Reply(Send("GETPOS"), "185500,126500,40\r");

            // 185500 becomes 1855000 and 40 becomes 400, both times ten.
            Assert.Equal(1855000, asx.instPosition.X);
            Assert.Equal(400, asx.instPosition.Z);
            Assert.True(done.Wait(5000));
            Assert.Equal(asx.instPosition.AsStringArray(), reported);
        }

        [Fact]
        public void PositionReplyWithTheWrongAxisCountIsNotStored()
        {
            // Four values for a three-axis unit are rejected as a whole, so X stays 0 and "token
            // cnt failure" is logged.
            Reply(Send("GETPOS"), "185500,126500,40,7\r");

            Assert.Equal(0, asx.instPosition.X);
            Assert.Contains(log, l => l.Contains("token cnt failure"));
        }

        [Fact]
        public void ExtentsFromMaxBoundAbsoluteMoves()
        {
            Reply(Send("MAX"), "X=1850,Y=1265,Z=160\r");

            Assert.Equal(185000, asx.machineExtents.X);
            Assert.Equal(160000, asx.machineExtents.Z);
            // A MAX reply without a W value leaves W_axis_installed false.
            Assert.False(asx.W_axis_installed);
            // The bound is inclusive: 1850 equals the X extent and is accepted, while 1851 is
            // refused.
            Assert.NotNull(Send("ABS", "1850", "1265", "160", "0"));
            Assert.Null(Send("ABS", "1851", "1265", "160", "0"));
        }

        [Fact]
        public void ViaticumRefusesTheIndexPastItsEnd()
        {
            int last = asx.viaticumLength - 1;

            Assert.True(asx.AddToViaticum("kept", last));
            Assert.Equal("kept", asx.RetrieveFromViaticum(last));
            Assert.False(asx.AddToViaticum("lost", asx.viaticumLength));
            // Reading past the end returns viaticumErrIndication rather than throwing.
            Assert.Equal(asx.viaticumErrIndication, asx.RetrieveFromViaticum(asx.viaticumLength));
        }

        [Fact]
        public void AUserLoggerTakesOverFromAnotherAndClearEmptiesADelegate()
        {
            ASX_7000.StringLogger mine = (s, e) => { };
            asx.logger = mine;
            Assert.Same(mine, asx.logger);

            System.Action handlers = () => { };
            handlers += () => { };
            // Clear takes the delegate by reference and sets the caller's multicast variable to
            // null.
            additionalExtensions.Clear(ref handlers);
            Assert.Null(handlers);
        }

        [Fact]
        public void SerialLineTestQueuesOneVersionQuery()
        {
            // The handler is called directly with "VER" as its sender and queues exactly one
            // command.
            asx.p7x00_DLL.serialLineTestHandler("VER", System.EventArgs.Empty);

            Assert.Equal(1, asx.pComm.BufferedCmdsCount);
        }

        [Fact]
        public void AuxInputReplySetsThatPortsState()
        {
            // For IN 3, the reply "1OK:" sets entry 3 of IO_PortStates to 1.
            Reply(Send("IN", "3"), "1OK:\r");

            Assert.Equal(1, asx.IO_PortStates[3]);
        }

        [Fact]
        public void FirmwareVersionsCompareSegmentBySegment()
        {
            Assert.True(SegmentedVerNo.IsFirmwareVerNo_1p2p5_orMoreRecent("1.2.5"));
            Assert.False(SegmentedVerNo.IsFirmwareVerNo_1p2p5_orMoreRecent("1.2.4"));
            Assert.False(SegmentedVerNo.IsFirmwareVerNo_1p2p5_orMoreRecent("1.2.4.1"));
            Assert.True(SegmentedVerNo.IsFirmwareVerNo_1p2p5_orMoreRecent("1.2.5.0"));
            Assert.True(new SegmentedVerNo("1.3") > new SegmentedVerNo("1.2.4"));
            // "1.300.2" fails to parse, so Success is false.
            Assert.False(new SegmentedVerNo("1.300.2").Success);
        }
    }
}

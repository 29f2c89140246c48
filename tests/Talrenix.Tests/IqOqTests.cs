/*
 * Tests the IQOQ view models and IQOQ_ManualControl with every hardware step failing, checking how
 * the failures are recorded, how pass flags combine and what ReportText writes. The private
 * ParseLimits and CornerN members are reached by reflection, so travel limits can be set and read
 * without a unit. MainViewModel.ForUnit sets the static is560Family and hasSolenoid flags, which
 * shape the report's pump section, so the report tests set them first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ASX_IQOQ.Models;
using ASX_IQOQ.ViewModels;
using Xunit;
using static ASX_IQOQ.ViewModels.ASXViewModel;

namespace Talrenix.Tests
{
    /// <summary>
    /// The links here are on no port, so every exchange takes HardwareComs' closed-port path and
    /// gets "Coms have been lost".
    /// </summary>
    public class IqOqTests
    {
        private const string LOST = "Coms have been lost";
        /// <summary>
        /// Report lines are separated by Environment.NewLine, so the expected text is built with
        /// it.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        private static IQOQ_ManualControl WithLimits(string maxReply)
        {
            var controls = new IQOQ_ManualControl(new COMS());
            // ParseLimits is private; calling it directly sets the travel limits from a MAX-style
            // reply without any exchange.
            typeof(IQOQ_ManualControl).GetMethod("ParseLimits", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controls, new object[] { maxReply });
            return controls;
        }

        /// <summary>
        /// Reads the non-public Corner1 to Corner4 properties; an unknown n makes GetProperty
        /// return null and GetValue throw NullReferenceException.
        /// </summary>
        private static int[] Corner(IQOQ_ManualControl controls, int n) =>
            (int[])typeof(IQOQ_ManualControl).GetProperty("Corner" + n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controls);

        [Fact]
        public void ForUnitPicksTheViewModelFromTheVerssReplyAndSetsTheReportFlags()
        {
            var coms = new COMS();

            // ForUnit also sets the static is560Family and hasSolenoid flags, which stay set for
            // later tests until something changes them.
            Assert.IsType<ASX5x0_Solenoid>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-560 V 1.2.3 12-JAN-2019\r", true));
            Assert.True(IQOQ_ManualControl.is560Family);
            Assert.True(IQOQ_ManualControl.hasSolenoid);

            // With false, this 5x0 reply gives plain ASX5x0 and clears hasSolenoid.
            Assert.IsType<ASX5x0>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-280 V 1.2.3 12-JAN-2019\r", false));
            Assert.False(IQOQ_ManualControl.hasSolenoid);

            Assert.IsType<ASX7x00_Oils>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-7600 OILS V 2.0.1 3/4/19\r", true));
            Assert.False(IQOQ_ManualControl.is560Family);
            Assert.False(IQOQ_ManualControl.hasSolenoid);

            Assert.IsType<ASX7x00>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-7400 V 2.0.1 3/4/19\r", false));
            // An OILS reply passed with false still gives plain ASX7x00.
            Assert.IsType<ASX7x00>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-7100 OILS V 2.0.1 3/4/19\r", false));
            Assert.IsType<Blank>(MainViewModel.ForUnit(coms, LOST, false));
            // Without the trailing carriage return a valid reply is not recognised and gives
            // Blank, as the lost-link text does.
            Assert.IsType<Blank>(MainViewModel.ForUnit(coms, "TALRENIX Technologies ASX-560 V 1.2.3 12-JAN-2019", false));
        }

        [Fact]
        public void MaxLimitsGiveTheCornersOfTheTravelRectangle()
        {
            var controls = WithLimits("X=100 Y=200 Z=300\r");
            Assert.Equal(300, controls.MaxZ_Depth);
            Assert.Equal(new[] { 0, 0, 300 }, Corner(controls, 1));
            Assert.Equal(new[] { 100, 0, 300 }, Corner(controls, 2));
            // The corners run (0,0), (X,0), (X,Y), (0,Y), each at the maximum Z.
            Assert.Equal(new[] { 100, 200, 300 }, Corner(controls, 3));
            Assert.Equal(new[] { 0, 200, 300 }, Corner(controls, 4));

            // A W value is appended as a fourth coordinate when the reply has one.
            Assert.Equal(new[] { 100, 200, 300, 40 }, Corner(WithLimits("X=100 Y=200 Z=300 W=40\r"), 3));
        }

        [Fact]
        public void MaxOnALostLinkIsABadFormat()
        {
            var e = Assert.Throws<FormatException>(() => new IQOQ_ManualControl(new COMS()).InitiateMaxExtents());
            // The lost-link reply cannot be parsed, and the message carries the reply text after
            // Bad Format.
            Assert.Equal("Bad Format: " + LOST, e.Message);
        }

        [Fact]
        public void FourCornersStopsAtTheFirstMoveNotAcknowledged()
        {
            var vm = new Blank(null) { _manualControls = WithLimits("X=100 Y=200 Z=300\r") };
            vm.ResetData();

            vm.GoToFourCorners();

            Assert.False(vm.FourCornersStatus);
            // Busy is cleared even though the travel failed.
            Assert.False(vm._manualControls.Busy);
            // The first move is ABS with X 100, Y 0 and 55; the third field is the depth
            // Travel_FourCorners takes (40 in the report test below), and the failed reply follows
            // Error Response.
            Assert.Equal(" Failed on corner number 1: ABS-100-0-55 -> Error Response: " + LOST, vm._manualControls.LastError);
            Assert.Equal(vm._manualControls.LastError, vm._manualControls.FourCornerResults);
        }

        [Fact]
        public void IoCheckOnALostLinkMarksEveryPinAnError()
        {
            var vm = new Blank(null) { _manualControls = new IQOQ_ManualControl(new COMS()) };
            vm.ResetData();
            vm.OutputSet[0] = true;

            vm.InspectIO();
            vm.UpdateIO();

            // There are four inputs and seven outputs, each marked Error, and IoInput holds -1 for
            // each failed input read.
            Assert.Equal(new List<IOState> { IOState.Error, IOState.Error, IOState.Error, IOState.Error }, vm.Input);
            Assert.Equal(7, vm.Output.Count);
            Assert.All(vm.Output, s => Assert.Equal(IOState.Error, s));
            Assert.False(vm.IOStatus);
            Assert.False(vm._manualControls.Busy);
            Assert.Equal(new[] { -1, -1, -1, -1 }, vm._manualControls.IoInput);
            Assert.Equal("Input pin number 4 failed", vm._manualControls.InputResults[4]);
            // Output pin 1 was asked on through OutputSet[0] and so is reported as Setting (1);
            // pin 2 is reported as Re-Setting (0).
            Assert.Equal("Setting (1) output pin number 1 failed", vm._manualControls.OutputResults[1]);
            Assert.Equal("Re-Setting (0) output pin number 2 failed", vm._manualControls.OutputResults[2]);

            // A clean reading afterwards passes: the earlier failure does not stick.
            for (int i = 0; i < vm._manualControls.IoInput.Count; i++) vm._manualControls.IoInput[i] = 1;
            for (int k = 0; k < vm._manualControls.IoOutput.Count; k++) vm._manualControls.IoOutput[k] = 1;
            vm.UpdateIO();
            Assert.True(vm.IOStatus);
        }

        [Fact]
        public void IoCheckRejectsAnOutputValueOtherThanZeroOrOne()
        {
            var controls = new IQOQ_ManualControl(new COMS());
            // Pin 1 is checked and recorded before pin 2's value of 5 throws, so exactly one
            // output result remains.
            Assert.Throws<ArgumentException>(() => controls.Validate_IO(0, new Dictionary<int, int> { { 1, 0 }, { 2, 5 } }));
            Assert.Equal("Re-Setting (0) output pin number 1 failed", Assert.Single(controls.OutputResults).Value);
        }

        [Fact]
        public void UnknownPumpIsRejectedAndLeavesTheControlsBusy()
        {
            var controls = new IQOQ_ManualControl(new COMS());
            Assert.Throws<ArgumentException>(() => controls.Toggle_Pump(1, 3));
            // Busy stays true after the throw.
            Assert.True(controls.Busy);
        }

        [Fact]
        public void OilsPumpsPassOnlyWhenBothPumpsAndTheStirrerPass()
        {
            var vm = new ASX7x00_Oils(null) { Pump1Success = true, Pump2Success = true, StirrerSuccess = true };
            Assert.True(vm.PumpsStatus);
            vm.StirrerSuccess = null;
            // All three true gives true; a null stirrer makes it false, and a false pump makes it
            // null.
            Assert.False(vm.PumpsStatus);
            vm.Pump2Success = false;
            Assert.Null(vm.PumpsStatus);
        }

        [Fact]
        public void ReportFor5x0WithSolenoidHasSolenoidLinesInPlaceOfPumps()
        {
            IQOQ_ManualControl.is560Family = true;
            IQOQ_ManualControl.hasSolenoid = true;
            var dt = new DateTime(2024, 5, 6, 7, 8, 9);

            // No travel or pump step has run, so each line takes its bare failed form and the IO
            // test reads Not performed; Version and SN are empty.
            string report = new IQOQ_ManualControl(new COMS()).ReportText(dt);

            Assert.Equal("Generation Date: " + dt + NL + NL + "Version: " + NL + NL + "SN: " + NL + NL
                + "Four Corner Travel failed" + NL + NL
                + "Solenoid Open:  failed" + NL + "Solenoid Close:  failed" + NL
                + "IO Test: Not performed", report);
        }

        [Fact]
        public void ReportFor7x00HasStirrerAndBothPumpsAndTheIoResults()
        {
            // Both static flags are set here because ForUnit and other tests leave them changed.
            IQOQ_ManualControl.is560Family = false;
            IQOQ_ManualControl.hasSolenoid = false;
            var dt = new DateTime(2024, 5, 6, 7, 8, 9);
            var controls = WithLimits("X=100 Y=200 Z=300\r");
            // Travel at depth 40 fails on the first corner, and its message goes into the report
            // after Four Corner Travel.
            controls.Travel_FourCorners(40);
            // Value 1 for pin 1 produces both the input line and the Setting (1) output line.
            controls.Validate_IO(1, new Dictionary<int, int> { { 1, 1 } });

            string report = controls.ReportText(dt);

            Assert.Equal("Generation Date: " + dt + NL + NL + "Version: " + NL + NL + "SN: " + NL + NL
                + "Four Corner Travel Failed on corner number 1: ABS-100-0-40 -> Error Response: " + LOST + NL + NL
                + "Stir On operations failed" + NL + "Stir Off operations failed" + NL
                + "Pump 1 On operations failed" + NL + "Pump 1 Off operations failed" + NL
                + "Pump 2 On operations failed" + NL + "Pump 2 Off operations failed" + NL + NL
                + "Input pin number 1 failed" + NL + NL
                + "Setting (1) output pin number 1 failed" + NL, report);
        }
    }
}

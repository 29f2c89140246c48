namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    /// <summary>
    /// Number of axis values a GETPOS reply carries: X, Y, Z, plus W where a W axis is installed.
    /// </summary>
    internal static class Specification
    {
        internal enum DeviceAxes { XYZ_Is_3 = 3, XYZG_Is_4 = 4 }
    }

    /// <summary>
    /// Gripper positions as the GRP command sends them (Gripper.gripperState).
    /// </summary>
    public static class GripperState
    {
        public enum ClosedOrOpened { Open = Gripper.gripperState.open, Close = Gripper.gripperState.close }
    }

    /// <summary>
    /// Fraction collector solenoid states as the FC_SOL command sends them (FcSolCmd.fracCollectorSolenoidState).
    /// </summary>
    public static class FracCollectorState
    {
        public enum OnOrOff { Off = FcSolCmd.fracCollectorSolenoidState.OFF, On = FcSolCmd.fracCollectorSolenoidState.ON }
    }
}

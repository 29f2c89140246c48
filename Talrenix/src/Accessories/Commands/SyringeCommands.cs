namespace Talrenix.Accessories.Commands
{
    public static class SyringeCommands
    {
        /// <summary>
        /// Verbatim string: a backslash then a forward slash.
        /// </summary>
        internal const string PT_PREFIX = @"\/";
        internal const string INIT_Valve_To_Left = "Y";
        internal const string INIT_Valve_To_Right = "Z";
        internal const string ABSOL = "A";//ABSOLUTE POSITION COMMAND AXXXXX (0 is full empty, 2000 is full filled = empty + plunger stroke)
        internal const string OUTPUT = "O";//OUTPUT [  /h0 Syringe moves to the output port ]
        internal const string INPUT = "I";//INPUT [  /h0  Syringe aspirates liquid ]
        internal const string QUERY = "Q";//Get Status
        internal const string EXEC = "R";//[ /0R Execute queued command ]
        internal const string VEL_Top = "V";//V08000 Initial/Final speed = 8000 *** Interesting in the sense that the profile is no longer trapezoidal.
        internal const string VEL_START = "v";//v00005 Start/Stop speed = 5 steps full/s [1-10]
        internal const string VEL_CUTOFF_Hz = "c";//c20000 [ 2,800-20000 Hz ] determines the average speed at which motor can be driven
        internal const string VEL_CUTOFF_STEPS = "C";//C00015 [1-255] determines the cutoff velocity in StepsFull/second (Min working speed)
        internal const string BACKLASH_COMP = "K";//K00000 Set the backlash compensation: # steps added when switching position (XXXXX) YXXXXX
        internal const string SLOPE = "L";//L04 Acceleration and deceleration values (4)
        internal const string SPEED = "S";
        internal const string MICRO_STEP_ON = "N1";//ON
        internal const string MICRO_STEP_OFF = "N0";
        internal const string ABSO_PLUNGER_POSITION = "?";//Get Plunger Position
    }
}

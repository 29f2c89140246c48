namespace Talrenix.Accessories.Commands
{
    public static class FlexFluidicsCommands
    {
        internal const string SYR_HOME = "SYR_HOME";
        internal const string SYR_ABS = "SYR_ABS-";//Syringe pump Absolute Position Command 0000 to 3000 (uL)
        internal const string SYR_REL = "SYR_REL-";//Syringe pump Relative Position Command 0000 to 3000 (uL)
        internal const string SYR_GET_SPD = "SYR_GET_SPD";//Get Stepper Velocity (uL/s)
        internal const string SYR_SET_SPD = "SYR_SET_SPD-";//1 to 3000 uL/s
        internal const string SYR_GET_POS = "SYR_GET_POS";//Get plunger Position (uL)
        internal const string SYR_GET_STATUS = "SYR_GET_STATUS";//Get Stepper Busy Status [Boolean]
        internal const string SYR_ASYNC_ABS = "SYR_ASYNC_ABS-";//Async Syringe pump Absolute Position Command (not using our logic) 0000 to 3000 (uL)
        internal const string SYR_ASYNC_REL = "SYR_ASYNC_REL-";//Async Syringe pump Relative Position Command (not using our logic) 0000 to 3000 (uL)
        internal const string SYR_STOP = "SYR_STOP";//'Interrupt host-initiated motion, used with Async commands
    }
}

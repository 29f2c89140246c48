namespace Talrenix.Accessories.Commands
{
    /// <summary>
    /// Command constants for the Autosampler 7000 model.
    /// </summary>
    public static class AutosamplerCommands
    {
        internal const string ABSOLUTE_POS = "ABS=";//'Probe goes to a defined XYZW position
        internal const string SD_ABSOLUTE_POS = "SDABS=";//'Probe goes to a defined XYZW position (device default speed)
        internal const string HOME = "HOME";//Home the Probe (Move all axis to their lowest point)
        /* Logic Chip 4 Model*/
        internal const string PartNumber = "GETDEVICESTRPARAM-1";//Get Chip Part Num
        internal const string MODEL = "GETDEVICESTRPARAM-2";//Get model name (mvx 7112, asx 520...)
        internal const string VERSION = "VER";//Get Firmware version
        internal const string VERSIONSS = "VERSS";//Get extended Firmware version (HW version "S" hardware PCB revision)
                                                  /* Logic Chip 4 and 5 Model*/
        internal const string FWVERSION = "FW VERSION";//Get Firmware version path name
        internal const string SERIAL_NUM = "GETDEVICESTRPARAM-3";//  Get the serial Number (stored in flash, only understand letter in string)
        internal const string MAX = "MAX";//Get the maximum travel values of each axis (in Steps)
        internal const string GET_XYZ_SPD = "GETSPD";//'Get the X,Y,Z,W speeds (in mm/s)
        internal const string SET_XYZ_SPD = "SETSPD=";//  'Set the X,Y,Z,W speeds (in mm/s)
        internal const string GET_POS = "GETPOS";//Get the current X,Y,Z,W position (in mm)
                                                 /* Relative Steps*/
        /// <summary>
        /// Send command to move the Autosampler a [ 0 to 30,000 ] Steps
        /// </summary>
        internal const string REL_X = "RELX=";
        /// <summary>
        /// Send command to move the Autosampler a [ -16,000 to 16,000 ] Step
        /// </summary>
        internal const string REL_Y = "RELY=";
        /// <summary>
        /// Send command to move the Autosampler a [ -11,000 to 11,000 ] Step
        /// </summary>
        internal const string REL_Z = "RELZ=";
        /// <summary>
        /// Send command to move the Autosampler a [ -8000 to 8000 ] Step
        /// </summary>
        internal const string REL_W = "RELW=";
        /* Relative positions */
        internal const string PROBE_UP = "UP";
        internal const string PROBE_DOWN = "DOWN=";
        internal const string PROBE_DOWN_W = "WDOWN=";
        internal const string Probe_UP_W = "WUP";
        internal const string CLEAR_BUFFER = "|";
        internal const string LIQUID_LEVEL_DETECT = "LVL_DETECT=";
        internal const string COLOR_LED = "COLOR=";
        internal const string ASX_STATUS = "AXSTATUS";
        internal const string HIT = "HIT=";
        internal const string GET_SAMPLE_AVOIDANCE_STATE = "GETSA";
        internal const string DISABLE_SAMPLE_AVOIDANCE = "SETSA-0";
        internal const string ENABLE_SAMPLE_AVOIDANCE = "SETSA-1";
        internal const string GET_SMARTSTIR_STATE = "GETSMRT";
        /// <summary>
        /// Five placeholders for settings, with the last field fixed to 0 to disable.
        /// </summary>
        internal const string DISABLE_SMARTSTIR = "SETSMRT-{0}-{1}-{2}-{3}-{4}-0";
        /// <summary>
        /// Six placeholders; the sixth is the enable value.
        /// </summary>
        internal const string ENABLE_SMARTSTIR = "SETSMRT-{0}-{1}-{2}-{3}-{4}-{5}";
    }
}

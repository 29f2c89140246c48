namespace Talrenix.Accessories.Commands
{
    public static class BalanceCommands
    {
        /// <summary>
        /// Verbatim string, so this is two backslashes.
        /// </summary>
        internal const string PREFIX = @"\\";

        /// <summary>
        /// Returns weight displayed immediately, regardless of setting (stabilized optional).
        /// </summary>
        internal const string QUERY_WEIGHT_IMMEDIATE = "Q";// Returns weight displayed immediately, regardless of auto-print setting.

        /// <summary>
        /// Waits until weight is stable to return the displayed weight.
        /// </summary>
        internal const string QUERY_WEIGHT_WHEN_STABILIZED = "S";//Waits until weight is stable to return the displayed weight.

        /// <summary>
        /// Returns the displayed value of the weight continuously.
        /// </summary>
        internal const string QUERY_WEIGHT_CONTINOUSLY = "SIR";//Returns the displayed value of the weight continuously.

        /// <summary>
        /// Stops returning the displayed weight continuously.
        /// </summary>
        internal const string STOP_CONTINOUSLY_WEIGHT_QUERY = "C";//Stops returning the displayed weight continuously.

        /// <summary>
        /// Turns the display back on if turned off; RS232 commands will still respond; keys are locked.
        /// </summary>
        internal const string DISPLAY_ON = "ON";//Turns the display back on if turned off; RS232 commands will still respond; keys are locked.

        /// <summary>
        /// Turns off the display; RS232 commands will still respond; keys are locked.
        /// </summary>
        internal const string DISPLAY_OFF = "OFF";//Turns off the display; RS232 commands will still respond; keys are locked.

        /// <summary>
        /// Adjusts the balance to zero if the weight put on the balance is close to zero. 
        /// </summary>
        internal const string RE_ZERO_BALANCE = "Z";//Adjusts the balance to zero if the weight put on the balance is close to zero. 

        /// <summary>
        /// Adjusts the balance according to a preset internal calibration weight.
        /// </summary>
        internal const string CALIBRATE = "CAL";//Adjusts the balance according to a preset internal calibration weight.

        /// <summary>
        /// Tares the balance.
        /// </summary>
        internal const string TARE = "T";//Tares the balance.

        /// <summary>
        ///  Query the balance to get the tare weight value.
        /// </summary>
        internal const string TARE_WEIGHT = "?PT";//Query the balance to get the tare weight value.

        /// <summary>
        /// Resets the Input buffer and Output buffer; returns the balance to the initial 
        /// states it was in when powered on, except for the 'ON/OFF' setting.
        /// </summary>
        internal const string RESET_ALL_BUFFERS = "SDX_INIT";//Resets the Input buffer and Output buffer; returns the balance to the initial states it was in when powered on, except for the 'ON/OFF' setting.
    }
}

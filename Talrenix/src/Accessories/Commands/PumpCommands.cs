namespace Talrenix.Accessories.Commands
{
    public static class PumpCommands
    {
        /// <summary>
        /// Empty command text; sending it sends only whatever prefix is added.
        /// </summary>
        public const string CLR_PRUNTIME_HRS = "";//Clear the pump on time (Run time Hours)**
        public const string GET_PRUNTIME_HRS = "";//GET the pump on time (Run time Hours) in HHHH:MM format**
        public const string GET_PSPD = "GETPSPD";//*Get the pump speed in term of percentage (%)
        public const string SET_PSPD = "SETPSPD=";//*Set the pump speed in term of percentage (%)
        public const string P_OFF = "PF";//*Switch off the Pump **this is the relay driven pump.
        public const string P_ON = "PN";//*Switch on the Pump
    }
}

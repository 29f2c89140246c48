using System.Collections.Generic;

namespace Talrenix.Accessories.Error_Codes
{
    /// <summary>
    /// Reads syringe answer blocks of the form "/", address, status char, and maps status chars to
    /// error names.
    /// </summary>
    public static class SyringeStatus
    {
        /// <summary> CASE Statues: /`Idle, /@Busy, /aInitialization, /bInvalidCommand, /cInvalidOperand, /dInvalidCommandSeq, /eFluidDetection, /fEEPROMFailure, /gDeviceNotInitialized, /iPlungerOverload, /jValveOverload, /kPlungerMoveNotAllowed, /oCommandOverflow                    
        /// </summary>

        /// <summary>Holder for the Ascii char of the start answer character</summary>
        private const int startAnswer_idx = 0;
        /// <summary>Holder for the Ascii char of the master address</summary>
        private const int masterAddress_idx = 1;
        /// <summary>Holder for the Ascii char representing a specific unit error type.</summary>
        private const int statusChar_idx = 2;

        /// <summary>Recieved messages from syringe start with a forward slash char</summary>
        internal const char StartAnswer = '/';
        /// <summary> Holder of char value [0]</summary>
        internal const char MasterAddress = '0';
        /// <summary> Normal 'Idle' characters</summary>
        internal const char StatusChar_NoError_Ready = '`';//['0x60' Upper_case_of_MasterAddress + NoError_Ready bit=0x20]
        /// <summary> Normal 'Busy' characters</summary>
        internal const char StatusChar_NoError_Busy = '@';//['0x40' Upper_case_of_MasterAddress + NoError_Busy bit=0x20]
        /// <summary> Startup state characters</summary>
        internal const char StatusChar_Initialization = 'a';//[ '0x61' Upper_case_of_MasterAddress + Initialization] [0x20 = Initialization bit]
        /// <summary> Invalid Command error</summary>
        internal const char StatusChar_InvalidCommand = 'b';//[ '0x62' Upper_case_of_MasterAddress + InvalidCommand] [0x02 = InvalidCommand bit]
        /// <summary> Invalid Operand error</summary>
        internal const char StatusChar_InvalidOperand = 'c';//[ '0x63' Upper_case_of_MasterAddress + InvalidOperand] [0x03 = InvalidOperand bit]
        /// <summary>  Invalid Command sequence</summary>
        internal const char StatusChar_InvalidCommandSeq = 'd';//[ '0x64' Upper_case_of_MasterAddress + InvalidCommandSeq] [0x04 = InvalidCommandSeq bit]
        /// <summary> Fluid Detection error</summary>
        internal const char StatusChar_FluidDetection = 'e';//[ '0x65' Upper_case_of_MasterAddress + FluidDetection] [0x05 = FluidDetection bit]
        /// <summary> EEPROM Failure error</summary>
        internal const char StatusChar_EEPROMFailure = 'f'; //[ '0x66' Upper_case_of_MasterAddress + EEPROMFailure] [0x06 = EEPROMFailure bit]
        /// <summary> Device Not Initialized error</summary>
        internal const char StatusChar_DeviceNotInitialized = 'g'; //[ '0x67' Upper_case_of_MasterAddress + DeviceNotInitialized] [0x07 = DeviceNotInitialized bit]
        /// <summary> Plunger Overload error</summary>
        internal const char StatusChar_PlungerOverload = 'i'; //[ '0x69' Upper_case_of_MasterAddress + PlungerOverload] [0x09 = PlungerOverload bit]
        /// <summary> Valve Overload error</summary>
        internal const char StatusChar_ValveOverload = 'j';//[ '0x6A' Upper_case_of_MasterAddress + ValveOverload] [0x0A = ValveOverload bit]
        /// <summary> Plunger Move Not Allowed error</summary>
        internal const char StatusChar_PlungerMoveNotAllowed = 'k'; //[ '0x6B' Upper_case_of_MasterAddress + PlungerMoveNotAllowed] [0x0B = PlungerMoveNotAllowed bit]
        /// <summary> Command Overflow error</summary>
        internal const char StatusChar_CommandOverflow = 'o';//[ '0x6F' Upper_case_of_MasterAddress + CommandOverflow] [0x0F = CommandOverflow bit]

        /// <summary>Dictionary to hold error name with respect to its status char.</summary>
        private static Dictionary<char, string> errortype = new Dictionary<char, string>()
        {
            { 'a', "Initialization" },
            { 'b', "Invalid Command" },
            { 'c', "Invalid Operand" },
            { 'd', "Invalid Command Sequence" },
            { 'e', "Fluid Detection" },
            { 'f', "EEPROM Failure" },
            { 'g', "Device Not Initialized" },
            { 'i', "Plunger Overload" },
            { 'j', "Valve Overload" },
            { 'k', "Plunger Move Not Allowed" },
            { 'o',"Command Overflow" }
        };

        /// <summary>
        /// Generic parser for determining busy from StatusChar bit arrays.
        /// </summary>
        /// <param name="statusChar"></param>
        /// <returns></returns>
        public static bool IsBusy(char statusChar)
        {
            // Only '@' counts as busy; error chars are not busy here.
            return statusChar.Equals(StatusChar_NoError_Busy);
        }

        public static bool IsReady(char stausChar)
        {
            // Only '`' counts as ready.
            return StatusChar_NoError_Ready.Equals(stausChar);
        }

        /// <summary>
        /// Get syringe specific errors (stringent)
        /// </summary>
        /// <param name="statusChar"></param>
        /// <returns></returns>
        public static bool HasError(char statusChar)
        {
            // Only chars in the error table count; '`', '@' and any unknown char give false.
            return errortype.ContainsKey(statusChar);
        }

        /// <summary>
        /// Get syringe specific errors (stringent)
        /// </summary>
        /// <param name="statusChar"></param>
        /// <returns></returns>
        public static string ErrorType(char statusChar)
        {
            // Unknown chars give an empty name rather than throwing.
            if (errortype.ContainsKey(statusChar))
                return errortype[statusChar];
            else
                return string.Empty;
        }

        /// <summary>
        /// Parses the syringe 'answer block' for status char at start answer.
        /// Valves and status byte
        /// _____________ _/____/
        /// /v|s|n|*|r|v|s|.
        /// </summary>
        /// <param name="answerBlock"></param>
        /// <returns></returns>
        public static char GetStatusChar(string answerBlock)
        {
            // The start char and address are not checked; only the third char is read.
            var answerBlock_charArr = answerBlock.ToCharArray();
            // Blocks of fewer than three chars give a space, which is neither busy, ready nor an
            // error.
            return answerBlock_charArr.Length > statusChar_idx ? answerBlock_charArr[statusChar_idx] : ' ';
        }
    }
}

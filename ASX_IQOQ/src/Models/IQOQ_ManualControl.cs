/*
 * Runs a manual installation and operational check of an instrument over a serial link and writes
 * the outcome as a text report. Each test method sends one or more commands through the shared
 * COMS object and stores its pass or fail result in a flag or dictionary. The report later reads
 * those flags and dictionaries, so the tests must run before GenerateReport. Travel_FourCorners
 * depends on InitiateMaxExtents having run first, because that call builds the corner coordinates.
 * The Busy flag marks the pump and travel tests while they run, and WaitIfBusy polls it.
 */
using Talrenix.WPF.Framework;
using Talrenix.XML.XElementExtensionMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Talrenix.WPF;
using System.Threading;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Windows.Ink;

namespace ASX_IQOQ.Models
{
    public class IQOQ_ManualControl
    {
        #region Data Members

        /// <summary>
        /// Every command goes through this link in one of two ways: the Write overload that takes a
        /// timeout and returns the reply through an out parameter, or a plain Write followed by
        /// polling _coms.Response until it ends with a carriage return.
        /// </summary>
        private COMS _coms;
        /// <summary>
        /// Default file name offered by the save dialog in GenerateReport.
        /// </summary>
        private const string FILE_NAME = "IQOQ_Report.txt";
       
        private List<object> arg;
        private const string VER = "VER"; //Returns Talrenix software vesion
        private const string PRESENT = "1";
        /// <summary>
        /// Matched without regard to case against the Z-travel query reply; a reply such as an
        /// error code followed by text counts as no Z travel.
        /// </summary>
        private const string ERROR = @"Error:\d+ .*";
        private const string GETDEVICEPARAM_ZTRAVEL = "GETDEVICEPARAM-10-2";
        private const string SERIAL_NUMBER = "GETDEVICESTRPARAM-3";
        private const char COMMA = ',';
        private const string TACK = "-";
        private const string PUMP0_ON_OPERATIONS = "Stir On operations";
        private const string PUMP0_OFF_OPERATIONS = "Stir Off operations";
        private const string PUMP1_ON_OPERATIONS = "Pump 1 On operations";
        private const string PUMP1_OFF_OPERATIONS = "Pump 1 Off operations";
        private const string PUMP2_ON_OPERATIONS = "Pump 2 On operations";
        private const string PUMP2_OFF_OPERATIONS = "Pump 2 Off operations";
        private const string PUMP_ON = "PMP ON";
        private const string PUMP_OFF = "PMP OFF";
        private const string MAX_TRAVEL = "MAX";
        /// <summary>
        /// A command passes only when its whole reply equals this exactly, trailing carriage return
        /// included, so any extra text in the reply counts as a failure.
        /// </summary>
        private const string OK = "OK:\r";
        /// <summary>
        /// The form "OK" takes in Validate_IO after the reply is split on carriage returns and
        /// colons.
        /// </summary>
        private const string parsedOK = "OK";
        private const string SX = "SX-";
        private const string RX = "RX-";
        private const string IN = "IN-";
        private const string SET_SUCCESS = "Setting (1) output pin number ";
        private const string RE_SET_SUCCESS = "Re-Setting (0) output pin number ";
        private const string WAS_SUCCESSFUL = " was successful";
        private const string FAILED = " failed";
        private const string INPUT_SUCCESS = "Input pin number ";
        private const string CONNECTIVITY = " has connection";
        private const string NO_CONNECTIVITY = " has no connection";
        private const int SET_PIN_1 = 1;
        private const int RE_SET_PIN_0 = 0;
        private const int PASS = 1;
        private const int FAIL = 0;
        private const int CONN = 1;
        private const int NO_CONN = 0;
        private const int responseONE = 0;
        private const int responseTWO = 1;
        private const string FOUR_CORNER = "Four Corner Travel";
        private const string ABS = "ABS-";
        private const string HOME = "HOME";
        private const int MIN_X = 0;
        private const int MIN_Y = 0;
        private const int MAX_X = 0;
        private const int MAX_Y = 1;
        private const int MAX_Z = 2;
        private const int MAX_W = 3;
        private const int X = 0;
        private const int Y = 1;
        private const int Z = 2;
        private const int W = 3;
        private const int TEN = 10;
        private const string SOLENOID_OPEN_OPERATIONS = "Solenoid Open: ";
        private const string SOLENOID_CLOSE_OPERATIONS = "Solenoid Close: ";
        private const string SOL_1 = "SOL-1";
        private const string SOL_0 = "SOL-0";
        private const string SOLENOID_RESPONSE = "GETDEVICEPARAM-25";
        private const string CR = "\r";
        private const string solPresent_2 = "2";
        private const string solPresent_3 = "3";
        /// <summary>
        /// W is copied into the corner arrays only when the MAX reply holds exactly four numbers.
        /// </summary>
        private const int HAS_W_AXIS = 4;
        private const int XandY_VALUES = 1;
        /// <summary>
        /// Set when a four-corner run fails and never cleared afterwards; FourCornerResults checks
        /// the success flag first, so a later successful run still reports success.
        /// </summary>
        private string fourCornersFailedMessage = string.Empty;

        public IQOQ_ManualControl(COMS coms)
        {
            _coms = coms;
        }

        #endregion

        #region Propties
        /// <summary>
        /// Set by Toggle_Pump and Travel_FourCorners while they talk to the device; WaitIfBusy
        /// polls it.
        /// </summary>
        public bool Busy { get; set; }

        /// <summary>
        /// Static, so one value is shared by every instance; when true, ReportText leaves out the
        /// stir and pump 2 lines.
        /// </summary>
        public static bool is560Family
        {
            get; set;
        }

        /// <summary>
        /// Static and shared like is560Family; chooses whether ReportText prints the solenoid lines
        /// or the pump 1 lines.
        /// </summary>
        public static bool hasSolenoid
        {
            get; set;
        }

        private List<Command> Script { get; set; }
        /// <summary>
        /// These stay null until ParseLimits fills them from the MAX reply, so Travel_FourCorners
        /// fails on null before that.
        /// </summary>
        private int[] Corner1 { get; set; }
        private int[] Corner2 { get; set; }
        private int[] Corner3 { get; set; }
        private int[] Corner4 { get; set; }

        /// <summary>
        /// The third number of the MAX reply, taken as the Z limit.
        /// </summary>
        public int MaxZ_Depth { get; set; }

       
        /// <summary>
        /// One entry per input pin in pin order: 0 or 1 from the device, or -1 when the reply was
        /// not OK.
        /// </summary>
        public List<int> IoInput { get; private set; }
        /// <summary>
        /// One entry per output in dictionary order: PASS (1) when the set or reset reply was
        /// exactly OK, otherwise FAIL (0).
        /// </summary>
        public List<int> IoOutput { get; private set; }

        public  bool Successful_FourCornnerTrav
        {
            get; private set;
        }

        public  bool Successful_pump0On_Operations
        {
            get; private set;
        }

        public  bool Successful_pump0Off_Operations
        {
            get; private set;
        }

        public  bool Successful_pump1On_Operations
        {
            get; private set;
        }

        public  bool Successful_pump1Off_Operations
        {
            get; private set;
        }

        public  bool Successful_pump2On_Operations
        {
            get; private set;
        }

        public  bool Successful_pump2Off_Operations
        {
            get; private set;
        }


        public  bool Successful_SolenoidOn_Operations
        {
            get; private set;
        }

        public  bool Successful_SolenoidOff_Operations
        {
            get; private set;
        }

        /// <summary>
        /// Each read sends a serial query and can block for up to ten seconds inside
        /// Send_Serial_Command.
        /// </summary>
        public bool IsZtravelPresent
        {
            get
            {
                return ZTravel_Present();
            }
            
          
        }

        /// <summary>
        /// Written only by Travel_FourCorners when a move fails.
        /// </summary>
        public  string LastError { get; private set; }

        /// <summary>
        /// Gives the suffix placed after the "Four Corner Travel" label: success text, then the
        /// stored failure detail if there is one, and otherwise the generic failed text.
        /// </summary>
        public string FourCornerResults
        {
            get
            {
                if (Successful_FourCornnerTrav) return WAS_SUCCESSFUL;
                if (!string.IsNullOrWhiteSpace(fourCornersFailedMessage)) return fourCornersFailedMessage;
                return FAILED;
            }

           
        }



        /// <summary>
        /// Each of these result properties turns its flag into the suffix appended to a label in
        /// ReportText; pump 0 appears there under the stir label.
        /// </summary>
        public string Pump0On_OpResults
        {
      
            get
            {
                if (Successful_pump0On_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }

        public string Pump0Off_OpResults
        {
            get
            {
                if (Successful_pump0Off_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }


        public string Pump1On_OpResults
        {
            get
            {
                if (Successful_pump1On_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }

        public string Pump1Off_OpResults
        {
            get
            {
                if (Successful_pump1Off_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }


        public string Pump2On_OpResults
        {
            get
            {
                if (Successful_pump2On_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }

        public string Pump2Off_OpResults
        {
            get
            {
                if (Successful_pump2Off_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }

        public string SolenoidOn_OpResults
        {
            get
            {
                if (Successful_SolenoidOn_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }

        public string solenoidOff_OpResults
        {
            get
            {
                if (Successful_SolenoidOff_Operations)
                    return WAS_SUCCESSFUL;
                return FAILED;
            }
        }


        /// <summary>
        /// Keyed by output pin number, with one set or reset message per pin.
        /// </summary>
        public Dictionary<int, string> OutputResults { get; private set; }
        /// <summary>
        /// Keyed by input number from 1 upward; inputs that answered OK with a value other than 0
        /// or 1 get no entry.
        /// </summary>
        public Dictionary<int, string> InputResults { get; private set; }

        #endregion


        #region Public 

        /// <summary>
        /// Sends SOL-1 to open or SOL-0 to close with a one-second timeout, and records success
        /// only in the flag for the direction requested.
        /// </summary>
        public void Toggle_Solenoid(bool on_off)
        {
            string response = string.Empty;
            _coms.Write(on_off ? SOL_1 : SOL_0, 1000, out response);
            
            if (on_off)
                Successful_SolenoidOn_Operations = response.Equals(OK);
            else
                Successful_SolenoidOff_Operations = response.Equals(OK);

        }

        /// <summary>
        /// Switches one pump on (any nonzero onOff) or off (0). pmpidx 0, 1 and 2 address a
        /// numbered pump; the default 99 sends the command without an index. Each call updates only
        /// the flag for that pump and direction.
        /// </summary>
        public void Toggle_Pump(int onOff, int pmpidx = 99)
        {
            Busy = true;
            string response = string.Empty;
            switch (pmpidx)
            {
                case 0:
                    // The stir speed command must be acknowledged first. Send_Serial_Command
                    // returns the raw reply, trailing carriage return included, so the comparison
                    // with OK works. If the port is busy it returns an empty string, no on or off
                    // command is sent, and the flags keep their old values.
                    if(Send_Serial_Command("STIRSP-5")==OK)
                    {

                        if (onOff.Equals(0))
                        {
                            _coms.Write("PF-0", 1000, out response);
                            Successful_pump0Off_Operations = response.Equals(OK);
                        }
                        else
                        {
                            _coms.Write("PN-0", 1000, out response);
                            Successful_pump0On_Operations = response.Equals(OK);

                        }
                    }
                    break;

                case 1:
                    if (onOff.Equals(0))
                    {
                        _coms.Write("PF-1", 1000, out response);
                        Successful_pump1Off_Operations = response.Equals(OK);
                    }
                    else
                    {
                        _coms.Write("PN-1", 1000, out response);
                        Successful_pump1On_Operations = response.Equals(OK);

                    }
                    break;

                case 2:
                    if (onOff.Equals(0))
                    {
                        _coms.Write("PF-2", 1000, out response);
                        Successful_pump2Off_Operations = response.Equals(OK);
                    }
                    else
                    {
                        _coms.Write("PN-2", 1000, out response);
                        Successful_pump2On_Operations = response.Equals(OK);

                    }
                    break;

                // The index-free PN and PF commands record their result in the pump 1 flags, so
                // the report shows them as pump 1.
                case 99:
                    if (onOff.Equals(0))
                    {
                        _coms.Write("PF", 1000, out response);
                        Successful_pump1Off_Operations = response.Equals(OK);
                     
                    }
                    else
                    {
                        _coms.Write("PN", 1000, out response);
                        Successful_pump1On_Operations = response.Equals(OK);

                    }
                    break;

                // Any index other than 0, 1, 2 or 99 throws here.
                default:
                    throw new ArgumentException("Invalid argument:  " + pmpidx + "\nArgument must be 0, 1, or 2");
            }
           
            Busy = false;
        }

        /// <summary>
        /// Sends MAX and turns the reply into MaxZ_Depth and the four corners; this must run before
        /// Travel_FourCorners.
        /// </summary>
        public void InitiateMaxExtents()
        {
            string response = string.Empty;
            _coms.Write(MAX_TRAVEL, 1000, out response);
            ParseLimits(response);
        }

        /// <summary>
        /// Returns false when the query failed or timed out (null), when the reply matches the
        /// error pattern, or when the port was busy (empty reply, whose first field is not "1").
        /// </summary>
        private bool ZTravel_Present()
        {
            string response = Send_Serial_Command(GETDEVICEPARAM_ZTRAVEL);
            if (response == null)
                return false;

            Regex errorRegex = new Regex(ERROR, RegexOptions.IgnoreCase);
            if (errorRegex.IsMatch(response))
                return false;

            // For a reply such as "1, 250\r" the trimmed first field is "1", so Z travel is
            // reported present.
            List<string> values = Array.ConvertAll(response.Split(COMMA), p => p.Trim()).ToList();
            return values[0] == PRESENT;
        }

        /// <summary>
        /// A solenoid is fitted when the first comma-separated field of the GETDEVICEPARAM-25 reply
        /// is 2 or 3. Like IsZtravelPresent, every read sends a serial query.
        /// </summary>
        public bool IsSolenoidPresent
        {
            get
            {
                string response = Send_Serial_Command(SOLENOID_RESPONSE);
                if (response == null)
                    return false;

                string value = response.Split(COMMA)[0].Trim();
                return value == solPresent_2 || value == solPresent_3;
            }
        }
       
        /// <summary>
        /// Moves to each corner at the given Z depth and then homes the head, stopping at the first
        /// reply that is not exactly OK. Each move allows 30 seconds.
        /// </summary>
        public void Travel_FourCorners(double zDepth)
        {
            Busy = true;
            List<int[]> corners = new List<int[]>();
            corners.Add(Corner1);
            corners.Add(Corner2);
            corners.Add(Corner3);
            corners.Add(Corner4);


            // With Corner2 = {1000, 0, 150} and zDepth 50 this builds "ABS-1000-0-50"; the Z sent
            // is zDepth, not the corner's stored Z.
            Command move1 = new Command() { FullCommandName = ABS + Corner1[X] + TACK + Corner1[Y] + TACK + zDepth.ToString(), TimeOut = 30000 };
            
            Command move2 = new Command() { FullCommandName = ABS + Corner2[X] + TACK + Corner2[Y] + TACK + zDepth.ToString(), TimeOut = 30000 };
           
            Command move3 = new Command() { FullCommandName = ABS + Corner3[X] + TACK + Corner3[Y] + TACK + zDepth.ToString(), TimeOut = 30000 };
            
            Command move4 = new Command() { FullCommandName = ABS + Corner4[X] + TACK + Corner4[Y] + TACK + zDepth.ToString(), TimeOut = 30000 };
            
            Command home = new Command() { FullCommandName = HOME, TimeOut = 30000 };
         


            // The sequence sent is the moves to corners 2, 3 and 4 followed by HOME.
            Script = new List<Command> { move2, move3, move4, home };

            int i = 0;
            string response = string.Empty;
            foreach (Command command in Script)
            {
                // i is the 1-based position within Script and is used only in the failure message.
                i++;
                response = string.Empty;
                _coms.Write(command.FullCommandName, 30000, out response );
                if (!response.Equals(OK))
                {
                    fourCornersFailedMessage = " Failed on corner number " + i +": "+ command.FullCommandName + " -> Error Response: "+ response;
                    LastError = fourCornersFailedMessage; 
                    Successful_FourCornnerTrav = false;
                  
                    // After a failure the head is sent HOME, its reply is not checked, and Busy is
                    // cleared before returning.
                    _coms.Write(HOME, 30000, out response);
                    Busy = false;
                    return;
                }
            }

           
            Successful_FourCornnerTrav = true;
            Busy = false;
        }

        #endregion


        #region Private



        /// <summary>
        /// Polls Busy every 250 ms on a thread-pool thread, so callers can await completion without
        /// blocking the UI thread.
        /// </summary>
        internal async Task WaitIfBusy()
        {
            await Task.Run(() => { while (Busy) { Thread.Sleep(250); } });
        }
        /// <summary>
        /// Sends each command in turn and stores the text it got in command.Response. It stops at
        /// the first write error, so later commands keep a null Response. A reply that has not
        /// ended with a carriage return within the command's TimeOut is stored as it stands.
        /// </summary>
        private void SendCommandList(List<Command> script)
        {
            if (script == null)
                return;

            foreach (Command command in script)
            {
                int timeElasped = 0;
                if (_coms.Write(command.FullCommandName).IsError)
                    return;

                // Polls in 125 ms steps; a TimeOut of 30000 allows 240 checks.
                while (!_coms.Response.EndsWith(CR) && timeElasped < command.TimeOut)
                {
                    Thread.Sleep(125);
                    timeElasped += 125;
                }

                command.Response = _coms.Response;
            }
        }


       

        /// <summary>
        /// Has three outcomes. It returns the raw reply with its trailing carriage return, or null
        /// if the write failed or no reply ended within ten seconds, or an empty string without
        /// sending anything if COMS reports it is busy. Callers must handle both null and empty.
        /// </summary>
        private string Send_Serial_Command(string command)
        {

            string returnStr = string.Empty;
            int timeElapsed = 0;
            bool repliedInTime = false;
            if (!_coms.BusyFlag)
            {
                if (_coms.Write(command).IsError)
                    return null;

                // 80 polls of 125 ms reach the 10000 ms limit; a reply that finishes only as the
                // count hits 10000 still counts as a timeout, because the check below is strictly
                // less than.
                while (!_coms.Response.EndsWith(CR) && timeElapsed < 10000)
                {
                    Thread.Sleep(125);
                    timeElapsed += 125;
                }

                if (timeElapsed < 10000)
                    repliedInTime = true;

                if (!repliedInTime)
                    return null;

              
                return _coms.Response;
            }
            return returnStr;
        }

        /// <summary>
        /// Splits the MAX reply into numbers and derives MaxZ_Depth and four corners in the X-Y
        /// plane.
        /// </summary>
        private void ParseLimits(string returnedLimits)
        {
            // Axis letters, letters of the MAX and ABS words, equals signs and spaces all act as
            // separators, so a reply like "X=1000 Y=800 Z=150" yields the tokens 1000, 800 and
            // 150.
            char[] delimiters = { 'A', 'B', 'S', 'M', 'W', 'X', 'Y', 'Z', '=', ' ' };
            string[] parsedReturn = returnedLimits.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            int[] limits = new int[parsedReturn.Length];
            int i = 0;
            foreach (string str in parsedReturn)
            {
                
                try
                {
                    int num=int.Parse(str);
                    if(i>1)
                    {
                            limits[i] = num;
                    }
                    else
                    {
                            limits[i] = num;
                    }
                    i++;
                }
                catch (FormatException e)
                {
                    // Any token that is not an integer aborts parsing, with the whole reply in the
                    // message; an integer too large for int raises OverflowException, which is not
                    // wrapped.
                    throw new FormatException("Bad Format: " + returnedLimits, e);
                }
            }

            // Fewer than three numbers in the reply makes this index throw
            // IndexOutOfRangeException.
            MaxZ_Depth = limits[Z];
      

            // With limits {1000, 800, 150} the corners become (0,0), (1000,0), (1000,800) and
            // (0,800), each with Z 150. Each array is as long as the number of parsed values.
            int[] _Corner1 = new int[limits.Length];
            _Corner1[X] = 0;
            _Corner1[Y] = 0;
            _Corner1[Z] = limits[Z];
            if (limits.Length == HAS_W_AXIS)
                _Corner1[W] = limits[W];
            Corner1 = _Corner1;

            int[] _Corner2 = new int[limits.Length];
            _Corner2[X] = limits[X];
            _Corner2[Y] = 0;
            _Corner2[Z] = limits[Z];
            if (limits.Length == HAS_W_AXIS)
                _Corner2[W] = limits[W];
            Corner2 = _Corner2;

            int[] _Corner3 = new int[limits.Length];
            _Corner3[X] = limits[X];
            _Corner3[Y] = limits[Y];
            _Corner3[Z] = limits[Z];
            if (limits.Length == HAS_W_AXIS)
                _Corner3[W] = limits[W];
            Corner3 = _Corner3;

            int[] _Corner4 = new int[limits.Length];
            _Corner4[X] = 0;
            _Corner4[Y] = limits[Y];
            _Corner4[Z] = limits[Z];
            if (limits.Length == HAS_W_AXIS)
                _Corner4[W] = limits[W];
            Corner4 = _Corner4;
        }

       
        /// <summary>
        /// First reads inputs 1 to numOfInputs, then drives each output in outDict, where the key
        /// is the pin and the value is 0 to reset or 1 to set. Both result dictionaries and lists
        /// are rebuilt on every call.
        /// </summary>
        public void Validate_IO(int numOfInputs, Dictionary<int, int> outDict)
        {
            char[] delimiters = {'\r', ':'};
        
            InputResults = new Dictionary<int, string>();
            IoInput = new List<int>();
            string returned = string.Empty;
            for (int i = 1; i <= numOfInputs; i++)
            {
                returned = string.Empty;
                _coms.Write(IN + i, 3000, out returned);
                // A reply like "1:OK:\r" splits into "1" and "OK"; the first token is the pin
                // state and the second must be OK.
                string[] parsedResults = returned.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                if (parsedResults.Length > 1 && parsedResults[1] == parsedOK)
                {
                    // A non-numeric state token makes short.Parse throw, ending the whole
                    // validation.
                    IoInput.Add(short.Parse(parsedResults[0]));
                    // States other than 0 and 1 are still added to IoInput but produce no
                    // InputResults text.
                    switch (short.Parse(parsedResults[0]))
                    {
                        case NO_CONN:
                            InputResults.Add(i, INPUT_SUCCESS + i.ToString() + NO_CONNECTIVITY);
                            break;
                        case CONN:
                            InputResults.Add(i, INPUT_SUCCESS + i.ToString() + CONNECTIVITY);
                            break;
                    }


                }
                else
                {
                        // A reply that did not split into a value and OK is recorded as failed,
                        // with -1 in IoInput.
                        InputResults.Add(i, INPUT_SUCCESS + i.ToString() + FAILED);
                        IoInput.Add(-1);
                }
            }

          
            OutputResults = new Dictionary<int, string>();
            IoOutput = new List<int>();
            returned = string.Empty;
           

            // Output pins are tested in the dictionary's enumeration order, and that order is the
            // order IoOutput takes.
            foreach(KeyValuePair<int, int> kvp in outDict)
            {
                Script = new List<Command>();
                switch (kvp.Value)
                {
                    case RE_SET_PIN_0:
                        _coms.Write(RX + kvp.Key, 3000, out returned);
                        if (returned.Equals(OK))
                        {
                            IoOutput.Add(PASS);
                            OutputResults.Add(kvp.Key, RE_SET_SUCCESS + kvp.Key + WAS_SUCCESSFUL);
                        }
                        else
                        {
                            IoOutput.Add(FAIL);
                            OutputResults.Add(kvp.Key, RE_SET_SUCCESS + kvp.Key + FAILED);
                        }

                        break;
                    case SET_PIN_1:
                        returned = string.Empty;
                        _coms.Write(SX + kvp.Key, 3000, out returned);
                        if (returned.Equals(OK))
                        {
                            IoOutput.Add(PASS);
                            OutputResults.Add(kvp.Key, SET_SUCCESS + kvp.Key + WAS_SUCCESSFUL);
                        }
                        else
                        {
                            IoOutput.Add(FAIL);
                            OutputResults.Add(kvp.Key, SET_SUCCESS + kvp.Key + FAILED);
                        }
                        break;
                    default:
                        // A value other than 0 or 1 throws after earlier pins have already been
                        // written and recorded.
                        throw new ArgumentException("Invalid argument:  "  + kvp.Value + "\nArgument must be 0 or 1");
                }

            }

            // Clears Busy at the end of the run.
            Busy = false;
        }

        /// <summary>
        /// Asks where to save the report, starting on the desktop, and writes ReportText there only
        /// if the user confirms; cancelling writes nothing.
        /// </summary>
        public void GenerateReport()
        {
            // The timestamp is taken before the dialog opens, so it marks when saving began rather
            // than when the file was written.
            DateTime dt = DateTime.Now;

            SaveFileDialog dialog = new SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = FILE_NAME
            };

            bool? result = dialog.ShowDialog();
            List<string> stringList = new List<string>(1);
            stringList.Add(" ");
            if (result == true)
            {
                try
                {
                    File.WriteAllText(dialog.FileName, ReportText(dt));
                }
                catch (IOException e)
                {
                    // Only IOException is wrapped; other exceptions from the write propagate as
                    // they are.
                    throw new IOException("Could not generate Report", e);
                }
            }

        }

        /// <summary>
        /// The text GenerateReport saves: date, version and serial number, then the results of each
        /// test this unit runs.
        /// </summary>
        internal string ReportText(DateTime dt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Generation Date: " + dt.ToString());
            sb.Append(Environment.NewLine).Append(Environment.NewLine);
            // A live serial query; a null result adds nothing after the label, and a normal reply
            // brings its trailing carriage return into the text.
            sb.Append("Version: " + Send_Serial_Command(VER));
            sb.Append(Environment.NewLine).Append(Environment.NewLine);
            sb.Append("SN: " + Send_Serial_Command(SERIAL_NUMBER));
            sb.Append(Environment.NewLine).Append(Environment.NewLine);
            sb.Append(FOUR_CORNER + FourCornerResults);
            sb.Append(Environment.NewLine).Append(Environment.NewLine);
            // Stir (pump 0) and pump 2 results appear only for units outside the 560 family.
            if (!is560Family)
            {
                sb.Append(PUMP0_ON_OPERATIONS + Pump0On_OpResults);
                sb.Append(Environment.NewLine);
                sb.Append(PUMP0_OFF_OPERATIONS + Pump0Off_OpResults);
                sb.Append(Environment.NewLine);
            }
                if (!hasSolenoid)
                {
                    sb.Append(PUMP1_ON_OPERATIONS + Pump1On_OpResults);
                    sb.Append(Environment.NewLine);
                    sb.Append(PUMP1_OFF_OPERATIONS + Pump1Off_OpResults);
                    sb.Append(Environment.NewLine);
                }
                else 
                {
                    sb.Append(SOLENOID_OPEN_OPERATIONS + SolenoidOn_OpResults);
                    sb.Append(Environment.NewLine);
                    sb.Append(SOLENOID_CLOSE_OPERATIONS + solenoidOff_OpResults);
                    sb.Append(Environment.NewLine);
                }
            if (!is560Family)
            {
                sb.Append(PUMP2_ON_OPERATIONS + Pump2On_OpResults);
                sb.Append(Environment.NewLine);
                sb.Append(PUMP2_OFF_OPERATIONS + Pump2Off_OpResults);
                sb.Append(Environment.NewLine).Append(Environment.NewLine);
            }
            // If Validate_IO never ran, InputResults is null and the NullReferenceException is
            // caught here, so the note replaces the IO section. If inputs were recorded but
            // outputs were not, the input lines come before the note.
            try
            {
                foreach (string str in InputResults.Values)
                {
                    sb.Append(str).Append(Environment.NewLine);
                }
                sb.Append(Environment.NewLine);
                foreach (string str in OutputResults.Values)
                {
                    sb.Append(str).Append(Environment.NewLine);
                }
            }
            catch (Exception)
            {

                sb.Append("IO Test: Not performed");
            }

            return sb.ToString();
        }

        #endregion

    }

    /// <summary>
    /// One scripted step: the text to send, the reply captured by SendCommandList, and how long to
    /// wait for it.
    /// </summary>
    public class Command
    {
        public string FullCommandName { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// In milliseconds; SendCommandList uses it as its polling limit, while Travel_FourCorners
        /// passes its own 30000 to Write.
        /// </summary>
        public int TimeOut { get; set; }

    }


}

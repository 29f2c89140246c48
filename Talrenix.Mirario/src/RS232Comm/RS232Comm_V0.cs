/*
 * Holds the pieces that queue serial commands and split the replies to them. Commands derive from
 * CommCompliantClass and are posted to commBuffer, whose insertCmd reports when the queue was
 * empty so the caller can start transmitting. Every commBuffer method that reads or changes the
 * list takes the same lock. Replies gather in a CommHandler's textSegmentsFromSource, and the
 * device object chosen by Comm_targetDvcType.dvcPointer cuts them into segments and removes them
 * from that text. CommRegistry maps port names to their CommHandler.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Linq;
using Talrenix.Mirario;
using FTD2XX_NET;
using System.IO.Ports;
using TALRENIX.Mirario.ASX7x00CommandSet;




namespace TALRENIX.Mirario.RS232Comm
{
    /// <summary>
    /// Base for queued commands: it carries the text sent, the reply received, a sequence number,
    /// an optional chain link and callbacks, and the constructor sets the defaults.
    /// </summary>
    public abstract class CommCompliantClass
    {
        internal bool lineTestInProgress { get; set; }

        /// <summary>
        /// Stays -1 until assigned; removeHOL_AND_ChainedCommands compares it to decide whether the
        /// next queued command belongs to the chain.
        /// </summary>
        internal int SequenceNumber { get; set; }
        internal string CommandAsTransmitted { get; set; }
        internal string ResponseAsReceived { get; set; }

        internal string CmdName { get; set; }
        internal bool ResponseExpected { get; set; }
        internal int CmdExecutionTime { get; set; }

        /// <summary>
        /// Marks the end of a reply; ASX_8x00.lexicalAnalysis takes its first match at or after the
        /// command's echo as the reply's last characters.
        /// </summary>
        internal Regex terminatingRegex;

        internal delegate string ResponseAnalysisFunction();
        /// <summary>
        /// The text "null", not a null reference, is what the default analysis returns.
        /// </summary>
        internal const string nullResponsePointer = "null";

        private ResponseAnalysisFunction responseAnalysis;
        internal ResponseAnalysisFunction ResponseAnalysis
        {
            get { return this.responseAnalysis; }
            set
            {
                // Null assignments are ignored, so once the constructor has run ResponseAnalysis
                // always holds a delegate.
                if (value != null) this.responseAnalysis = value;
            }
        }

        /// <summary>
        /// Read back as CommCompliantClass when the chain is followed; a value of any other type
        /// ends the chain as if it were null.
        /// </summary>
        internal object chainedTo { get; set; }
        internal passThruSpace.PassThruInstance passThroughCmd;

        internal ASX_7000.TransmitNotificationFunction TransmissionAlert
        { get; set; }

        /// <summary>
        /// Starts as a boxed 0 and is set to null by decimateCommand; Content prints it while it is
        /// non-null, so a fresh command is listed with "0".
        /// </summary>
        internal object timerPkt;

        public delegate void CommandCompletionCallback(Object pCommCompliantClass);
        internal CommandCompletionCallback completionCallBack { get; set; }

        internal InstCommand instCmd = null;

        internal CommCompliantClass()
        {
            lineTestInProgress = false;
            SequenceNumber = -1;
            CommandAsTransmitted = string.Empty;
            ResponseAsReceived = string.Empty;
            ResponseExpected = true;
            CmdExecutionTime = -1;          // default value of negative one.
            timerPkt = 0;
            ResponseAnalysis = nullResponseAnalysis;

            completionCallBack = null;
            TransmissionAlert = null;

            terminatingRegex = new Regex("\r");                     // default; sub-classes of this class OVERRIDE this default pattern.
            ResponseExpected = true;
            chainedTo = null;
            instCmd = null;
        }

        public override string ToString()
        {
            StringBuilder temp = new StringBuilder("Cmd Name: \"" + CmdName + "\" ");
            temp.Append("Seq No: " + SequenceNumber.ToString());
            return temp.ToString();
        }

        private string nullResponseAnalysis()
        {
            return nullResponsePointer;
        }

        /// <summary>
        /// The instance must be an InstCommand, because the cast result is used without a check; it
        /// drops the command's references after removeHeadOfList takes it off the queue.
        /// </summary>
        internal void decimateCommand()
        {
            InstCommand x = this as InstCommand;
            x.chainedTo = null;
            x.timerPkt = null;
            x.Autosampler = null;
            x.CmdName = null;
        }

    }

    public static class extensions
    {
        /// <summary>
        /// Makes carriage returns readable in text, e.g. "AB\r" becomes "AB(CR)".
        /// </summary>
        internal static string render_CRs_visible(this string x)
        {
            return (x.Replace("\r", "(CR)"));
        }
    }

    class SerialStateChangeEventArguments : System.EventArgs
    {
        private object[] args;
        internal SerialStateChangeEventArguments(object[] x)
        {
            this.args = x;
        }

        internal object[] Args {
            get { return this.args; }
        }

        /// <summary>
        /// Indexes into Args; count is 3, and rsponsStg takes the next value, 4.
        /// </summary>
        internal enum arg
        {
            txIDX = 0,          // tranmissibles index
            initiateIDX = 1,    // initiate transmission index
            pInstCmd = 2,       // pointer to Command
            count = 3,          // count of object[] items
            rsponsStg            // response string
        };
    }


    public class TimerSupportArgs : System.EventArgs
    {
        internal object[] args;

        internal TimerSupportArgs(object[] x)
        {
            args = x;
        }

        /// <summary>
        /// An index outside the array reads as a boxed 0, and writes to it are ignored, so neither
        /// direction throws.
        /// </summary>
        internal object this[int index]
        {
            get
            {
                if (index < 0 || index >= args.Length) return 0;
                return args[index];
            }
            set
            {
                if (index >= 0 && index < args.Length) args[index] = value;
            }
        }


        /// <summary>
        /// delay, interval and tmrPacket all share slot 1, so the meaning of that slot depends on
        /// the purpose the array was built for.
        /// </summary>
        internal enum TmrSuppArgsID
        {
            eventReason = 0,
            delay = 1,
            handlerDelegate = 2,
            pCommand = 3,
            interval = 1,
            tmrPacket = 1
        }
    }


    public static class CommRegistry
    {
        /// <summary>
        /// Holds one handler per port name; Register and RemoveFromRegistry change it only inside
        /// RegistryLock.
        /// </summary>
        static Dictionary<string, CommHandler> serPortRegistry;
        static Object RegistryLock;

        static CommRegistry()
        {
            serPortRegistry = new Dictionary<string, CommHandler>();
            RegistryLock = new Object();
        }


        internal static bool RegistryContainsKey(string COMn)
        {
            return serPortRegistry.Keys.Contains(COMn);
        }

        /// <summary>
        /// Returns true only when the port was not yet present; a duplicate name leaves the handler
        /// already registered in place and returns false.
        /// </summary>
        internal static bool Register(string CommPort, CommHandler x)
        {
            bool retVal = false;
            lock (RegistryLock)
            {
                if (!serPortRegistry.Keys.Contains(CommPort))
                {
                    serPortRegistry.Add(CommPort, x);
                    retVal = true;
                }
            }
            return retVal;
        }

        internal static bool RemoveFromRegistry(string CommPort)
        {
            bool retVal = false;
            lock (RegistryLock)
            {
                if (serPortRegistry.Keys.Contains(CommPort))
                {
                    serPortRegistry.Remove(CommPort);
                    retVal = true;
                }
            }
            return retVal;
        }


        /// <summary>
        /// A null or empty name, or one that is not registered, yields null.
        /// </summary>
        internal static CommHandler HandlerAssociatedWith(string portname)
        {
            CommHandler retVal = null;
            lock (RegistryLock)
            {
                if (!string.IsNullOrEmpty(portname))
                {
                    serPortRegistry.TryGetValue(portname, out retVal);
                }
            }
            return retVal;
        }
    }
}

namespace TALRENIX.Mirario.RS232Comm
{
    abstract class Comm_targetDvcType
    {
        internal string CommConfiguration { get; set; }

        internal Comm_targetDvcType()
        {

        }

        /// <summary>
        /// Only ASX_7x00 and ASX_8x00 are accepted; any other value throws ArgumentException.
        /// </summary>
        internal static Comm_targetDvcType dvcPointer(CommHandler.connectedToDvc machine)
        {
            Comm_targetDvcType retVal = null;
            if (machine == CommHandler.connectedToDvc.ASX_7x00)
            {
                retVal = new ASX_7x00(CommHandler.connectedToDvc.ASX_7x00);
            }
            else if (machine == CommHandler.connectedToDvc.ASX_8x00)
            {
                retVal = new ASX_8x00(CommHandler.connectedToDvc.ASX_8x00);
            }
            else
            {
                throw new ArgumentException("invalid device-specific argument");
            }
            return retVal;
        }


        /// <summary>
        /// The default hands back the whole pending text as one segment and empties the handler's
        /// buffer, so each call consumes everything received so far.
        /// </summary>
        internal virtual string[] lexicalAnalysis(CommCompliantClass pCommand, CommHandler pComm)
        {
            string[] retVal = null;
            string textSegmenFromResponse = String.Copy(pComm.textSegmentsFromSource);
            pComm.textSegmentsFromSource = String.Empty;
            retVal = new string[1] { textSegmenFromResponse };
            return retVal;
        }
    } // class Comm_targetDvcType


    class ASX_7x00 : Comm_targetDvcType
    {
        internal ASX_7x00(CommHandler.connectedToDvc dvcType)
            : base()
        {
            // The configuration string is the enum member's name.
            CommConfiguration = dvcType.ToString();
        }
    }

    class ASX_8x00 : Comm_targetDvcType
    {
        internal ASX_8x00(CommHandler.connectedToDvc dvcType)
            : base()
        {
            CommConfiguration = dvcType.ToString();
        }


        /// <summary>
        /// Cuts the pending text in two passes, first the STAT data and then the reply that follows
        /// the echo of the sent command. Each piece found is removed from
        /// pComm.textSegmentsFromSource, and any text left over stays there for a later call.
        /// </summary>
        internal override string[] lexicalAnalysis(CommCompliantClass pCommand, CommHandler pComm)
        {
            int textLength = pComm.textSegmentsFromSource.Length;

            int startOfResponseStart = 0;
            Encoding ascii = new ASCIIEncoding();
            int endOfResponseLength = 0;
            string capturedResponse;
            int idx = 0;
            
            Stack<string> textSegments = new Stack < string> ();
            // Do explicit removal of "STAT" chars but for those responses that are requested by parsing of the Response stream, 
            // implicit removal is performed.

            
            MatchCollection StatResponses = CommHandler.STAT_Regex.Matches(pComm.textSegmentsFromSource); // returns a MatchCollection object
            Match prunePiece;
            Regex crsRemovalPattern = new Regex("^[?\r]+"); // used after a command-matching render is found.
            // 1. remove Explicitly-Requested (ER) responses first.
            for (int i = StatResponses.Count - 1; i >= 0; i--)
            {
                prunePiece = StatResponses[i];
                capturedResponse = prunePiece.Groups["statData"].Value;
                // Only the "statData" group's span is removed; the rest of each STAT match stays
                // in the buffer.
                pComm.textSegmentsFromSource = pComm.textSegmentsFromSource.Remove(prunePiece.Groups["statData"].Index, prunePiece.Groups["statData"].Length);
                textSegments.Push(capturedResponse);
            }


            string examinee = String.Empty;
            // 2. .) Now remove implicit (ie., non-STAT) responses, if any. The above "remove" operation of s.textSegmentsFromResponse is destructive.
            if (!pCommand.CommandAsTransmitted.StartsWith("STAT"))
            {
                // Drops the sent command's last character to get the echo to look for, e.g.
                // "ABC\r" becomes "ABC"; if that echo is not found, the search starts at 0.
                capturedResponse = pCommand.CommandAsTransmitted.Substring(0, pCommand.CommandAsTransmitted.Length - 1);
                if ((idx = pComm.textSegmentsFromSource.IndexOf(capturedResponse)) < 0)
                {
                    idx = 0;
                }
                
                MatchCollection responses = pCommand.terminatingRegex.Matches(pComm.textSegmentsFromSource, idx);
                if (responses.Count > 0)
                {
                    
                    // The length runs from idx through the end of the first terminator match: with
                    // idx 4 and a match of length 1 at index 10, it is 10 - 4 + 1 = 7, covering
                    // characters 4 to 10.
                    endOfResponseLength = responses[0].Groups[0].Index - idx + responses[0].Groups[0].Length;
                    capturedResponse = pComm.textSegmentsFromSource.Substring(idx, endOfResponseLength);
                    // Removes the captured reply, and the '?' and CR characters after it, from idx;
                    // any text ahead of the echo stays in the buffer.
                    pComm.textSegmentsFromSource = pComm.textSegmentsFromSource.Remove(idx, capturedResponse.Length);
                    Match terminator;
                    // The pattern is anchored, so only a run of '?' and CR directly after the
                    // removed reply is stripped.
                    if ((terminator = crsRemovalPattern.Match(pComm.textSegmentsFromSource.Substring(idx))).Success)
                    {
                        pComm.textSegmentsFromSource = pComm.textSegmentsFromSource.Remove(idx, terminator.Groups[0].Length);
                    }
                    textSegments.Push(capturedResponse);
                }
            }

            // Stack order puts the echo reply, when there is one, first, and the STAT data after
            // it in source order, because the STAT matches were pushed last-to-first.
            return textSegments.ToArray();
        }
    }   // end-of-class  ASX_8x00
}

namespace TALRENIX.Mirario.RS232Comm
{
    /// <summary>
    /// FIFO of commands waiting to be sent, where the head is the command in progress; every method
    /// that reads or changes the list locks on transmissiblesLox[transmissiblesLock].
    /// </summary>
    public class commBuffer
    {
        internal delegate void CommandBufferEmpty(Object sender, System.EventArgs e);
        internal event CommandBufferEmpty CommandBufferEmptyEvent;

        public delegate void StringLogger(object sender, EventArgs e);

        List<CommCompliantClass> buff;
        ASX_7000 UI_ptr;
        internal bool abortHasBeenIssued { get; set; }

        static readonly int transmissiblesLock = 0;
        static readonly int headOfList = 0;
        static readonly int HeirApparent_1 = 1;
        object[] transmissiblesLox = new object[] { new Object(), new Object() };

        /// <summary>
        /// Passed as the sender when CommandBufferEmptyEvent is raised.
        /// </summary>
        internal Thread threadAwaitingEmptyCmdBuffer = null;

        internal CommCompliantClass Peek()
        {
            lock (transmissiblesLox[transmissiblesLock])
            {
                // Gives null when the queue is empty, without removing anything.
                return buff.Count > 0 ? buff[headOfList] : null;
            }
        }

        internal int cmdCount()
        {
            lock (transmissiblesLox[transmissiblesLock])
            {
                return this.buff.Count;
            }
        }

        internal void Clear()
        {
            lock (transmissiblesLox[transmissiblesLock])
            {
                buff.Clear();
                // Clearing the queue also resets the abort flag.
                abortHasBeenIssued = false;
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers must already hold the list lock.
        /// </summary>
        private bool IsEmpty
        {   // Called from within a lock block...
            get { return buff.Count == 0; }
        }

        internal void RaiseEmptyBufferEvent()
        {
            // removeHeadOfList calls this while holding the list lock, so handlers run inside that
            // lock.
            if (CommandBufferEmptyEvent != null) { CommandBufferEmptyEvent(this.threadAwaitingEmptyCmdBuffer, new System.EventArgs()); }
        }

        /// <summary>
        /// Removes the head and raises the empty event if that leaves the queue empty. On an
        /// already empty queue it still raises the event and logs message 39.
        /// </summary>
        internal void removeHeadOfList()
        {
            lock (transmissiblesLox[transmissiblesLock])
            {
                if (!IsEmpty)
                {   // Called from within a lock block...
                    CommCompliantClass discard = buff[headOfList];
                    buff.RemoveAt(headOfList);
                    discard.decimateCommand();
                    if (IsEmpty)
                    {
                        RaiseEmptyBufferEvent();
                    }
                }
                else
                {
                    this.RaiseEmptyBufferEvent();
                    this.UI_ptr.p7x00_DLL.events.sequesterCallToLogger(ASX_7000.loggerMessages[39] + "\n");
                }
            }
        }


        internal commBuffer(ASX_7000 UserIntfc)
        {
            buff = new List<CommCompliantClass>();
            buff.Clear();
            abortHasBeenIssued = false;
            UI_ptr = UserIntfc;
        }

        /// <summary>
        /// Returns true only when the queue was empty before the add, which tells the caller to
        /// start transmitting; otherwise the command waits its turn. For pass-through, a backslash
        /// is prepended, e.g. "ABC\r" becomes "\ABC\r".
        /// </summary>
        internal bool insertCmd(CommCompliantClass cmd)
        {  // to POST a command for execution, insert a command
            bool isEmpty = false;
            lock (transmissiblesLox[transmissiblesLock])
            {

                if (cmd.passThroughCmd != null && cmd.passThroughCmd.PassThru)
                {
                    cmd.CommandAsTransmitted = cmd.CommandAsTransmitted.Insert(0, @"\");
                }
                // if this is the first command to post, then return "true" to invoke the transmisson method.
                isEmpty = (buff.Count == 0);
                buff.Add(cmd);
            }
            return isEmpty;
        }

        /// <summary>
        /// Keeps only the head, the command in progress, and drops every queued command behind it.
        /// </summary>
        internal void clearAllButHOL()
        {
            lock (transmissiblesLox[transmissiblesLock])
            {
                if (this.buff.Count > 0)
                {
                    CommCompliantClass first = this.buff[0];
                    this.buff.Clear();
                    this.buff.Add(first);
                }
            }
        }

        /// <summary>
        /// Only when mustBeOne is 1 is the command placed right behind the head, or appended when
        /// the queue holds fewer than two. Any other value changes nothing. The count returned is
        /// read after the lock is released.
        /// </summary>
        internal int ILLICIT_InsertCmd(int mustBeOne, CommCompliantClass cmd)
        {
            if (mustBeOne == HeirApparent_1)
            {     //  mishchevous...
                lock (transmissiblesLox[transmissiblesLock])
                {
                    if (this.buff.Count > 1)
                    {
                        this.buff.Insert(mustBeOne, cmd);
                    }
                    else
                    {
                        this.buff.Add(cmd);
                    }
                }
            }
            return cmdCount();
        }


        internal string Content()
        {
            string retVal = "Comm_Transmissibles: ";
            string theContent = string.Empty;

            StringBuilder composite = new StringBuilder();
            lock (transmissiblesLox[transmissiblesLock])
            {
                composite.Clear();
                foreach (CommCompliantClass CC in buff)
                {
                    // Each command's text must have at least one character, because its last
                    // character is cut off before quoting.
                    composite.Append("\"" + CC.CommandAsTransmitted.Substring(0, CC.CommandAsTransmitted.Length - 1) + "\"\n" + "\t");
                    if (CC.timerPkt != null)
                    {
                        composite.Append(CC.timerPkt.ToString());
                    }
                }
                if ((theContent = composite.ToString()).Length == 0)
                {
                    // An empty queue is reported as "Comm_Transmissibles:  Empty".
                    theContent = " Empty";
                }
            }
            return retVal + theContent;
        }

        /// <summary>
        /// Removes the head, then keeps removing the new head while it has the sequence number of
        /// the command the removed one is chained to. Example: heads with sequence numbers 5, 6, 9,
        /// where 5 chains to 6 and 6 chains to a command numbered 7. Both 5 and 6 are removed, 7
        /// does not match 9, message 38 is logged, and 9 remains. The result tells whether the
        /// queue is now empty.
        /// </summary>
        internal bool removeHOL_AND_ChainedCommands()
        {

            CommCompliantClass nextCmd;     // there is no "next command" for chainedCommand == null

            bool chainSequenceMismatch = false;

            lock (transmissiblesLox[transmissiblesLock])
            {
                if (buff.Count > 0)
                {
                    do
                    {
                        nextCmd = buff[headOfList].chainedTo as CommCompliantClass;
                        buff.RemoveAt(headOfList);
                        if (nextCmd == null || buff.Count == 0)
                        {
                            break;  // degenerate case.  no next command packet.  so...
                        }

                        // see that the head of list command is the same command, by value, as "nextCmd"
                        if (chainSequenceMismatch = nextCmd.SequenceNumber != buff[headOfList].SequenceNumber)
                        {
                            break;
                        }
                    } while (true);

                    // we are done because the chained command doesn't match the head of chain.

                    if (chainSequenceMismatch && this.UI_ptr.p7x00_DLL.events.logger != null)
                    {
                        this.UI_ptr.p7x00_DLL.events.sequesterCallToLogger(ASX_7000.loggerMessages[38]);
                    }
                }
            }
            return buff.Count == 0;
        }


        /// <summary>
        /// Unlike the member decimateCommand, this one ignores any command that is not an
        /// InstCommand.
        /// </summary>
        internal void decimateCommand(CommCompliantClass x)
        {
            if (x is InstCommand)
            {
                x.timerPkt = null;
                InstCommand instCommand = x as InstCommand;
                instCommand.chainedTo = null;
                instCommand.timerPkt = null;
                instCommand.Autosampler = null;
                instCommand.CmdName = null;
            }
        }
    }   // end-of-class commBuffer
}

/*
 * Keeps a reply timeout in milliseconds for each known command name, as a dictionary from
 * upper-case name to a stack of delay entries. The constructor fills the table once, and each
 * stack starts with one of the shared permanent 5, 10, 15 or 20 second entries as its base.
 * setCmdTimerTemporaryValue pushes a temporary delay given in seconds onto a command's stack.
 * timerExpirationDelayIn_MS reads the top entry and removes it if it is temporary, so each raise
 * applies to exactly one read. The peek and pop methods inspect or drop the top entry, and no path
 * in this code removes a stack's last entry.
 */
using System;
using System.Collections.Generic;

namespace Talrenix.Mirario
{
    /// <summary>
    /// One reply timeout. Permanent entries stay as the base of a command's stack; temporary ones
    /// are removed after one use.
    /// </summary>
    public class expirationDelay
    {
        /// <summary>
        /// Timeout in milliseconds that timerExpirationDelayIn_MS and the peek method return while
        /// this entry is on top of a stack.
        /// </summary>
        internal int defaultDelay_inMS;
        /// <summary>
        /// When false, timerExpirationDelayIn_MS pops the entry after reading it, but only if it is
        /// not the stack's only entry.
        /// </summary>
        internal readonly bool permanent;
        /// <summary>
        /// With no arguments this gives a temporary 5000 ms entry.
        /// </summary>
        internal expirationDelay(int delayPeriodInMS = 5000, bool permanence = false)
        {
            defaultDelay_inMS = delayPeriodInMS;
            permanent = permanence;
        }
    }

    /// <summary>
    /// Per-command stack of timeouts. The bottom entry is the base value, and pushed entries
    /// override it until popped.
    /// </summary>
    public class expirationStack
    {
        /// <summary>
        /// Never empty: both constructors push one entry, and every pop in this code first checks
        /// that more than one remains, so Peek on it does not throw.
        /// </summary>
        internal Stack<expirationDelay> cmdExpiration;
        /// <summary>
        /// The base entry made here is temporary, yet it survives reads because
        /// timerExpirationDelayIn_MS only pops when the stack holds more than one entry.
        /// </summary>
        internal expirationStack(int delayIn_MS)
        {
            cmdExpiration = new Stack<expirationDelay>();
            cmdExpiration.Push(new expirationDelay(delayIn_MS, permanence: false));
        }
        /// <summary>
        /// Pushes the given entry itself, so stacks built from one shared entry all read its
        /// current value.
        /// </summary>
        internal expirationStack(expirationDelay ED)
        {
            cmdExpiration = new Stack<expirationDelay>();
            cmdExpiration.Push(ED);
        }
    }

    /// <summary>
    /// Table of reply timeouts per command name. Temporary raises are pushed on top of each
    /// command's stack.
    /// </summary>
    public class CmdExpiration
    {
        /// <summary>
        /// Used here only for its logger delegate, which is checked for null before each call.
        /// </summary>
        internal ASX_7000 UI_Layer;
        /// <summary>
        /// Maps a command name to its timeout stack; filled once by
        /// initializeCmdExpirationDictionary during construction.
        /// </summary>
        internal Dictionary<string, expirationStack> CmdExpirationDictionary;

        private expirationDelay default_5Sec_Delay_Permanent, secs_20_Permanent, secs_15_Permanent, 
                                secs_10_Permanent, secs_1_Permanent;
        /// <summary>
        /// Named values for the permanence argument of expirationDelay, so each call reads as
        /// Permanent or Temporary.
        /// </summary>
        private const bool Permanent = true, Temporary = false;
        /// <summary>
        /// Upper bound for the range checks in both the seconds validator and
        /// setCmdTimerTemporaryValue; set once in the constructor.
        /// </summary>
        internal int MaxSecondsIn_MS { get; private set; }
        /// <summary>
        /// Multiplies by 10, not 1000 as setCmdTimerTemporaryValue does, so 5 seconds is checked as
        /// 50.
        /// </summary>
        internal bool viableCmdTimerValue_IN_SECS(int expirationDelay_IN_Seconds)
        {
            // Worked case: 5 seconds gives 50, which lies between 1 and MaxSecondsIn_MS; 0 or any
            // negative value gives at most 0 and fails.
            return TALRENIX.Mirario.ASX7x00Common.common.inRange(expirationDelay_IN_Seconds * 10, 1, MaxSecondsIn_MS);
        }
        internal CmdExpiration(ASX_7000 Autosampler)
        {
            UI_Layer = Autosampler;
            // About int.MaxValue / 10, so seconds * 10 stays within int for any value that passes
            // the range check.
            MaxSecondsIn_MS = 214748364;

            // One shared instance per delay. Many stacks hold the same object, so changing
            // defaultDelay_inMS on one changes every command that uses it.
            default_5Sec_Delay_Permanent = new expirationDelay(5000, Permanent);
            secs_1_Permanent             = new expirationDelay(1000, Permanent);
            secs_20_Permanent            = new expirationDelay(20000, Permanent);
            secs_15_Permanent            = new expirationDelay(15000, Permanent);
            secs_10_Permanent            = new expirationDelay(10000, Permanent);

            // Must run after the shared entries above are created, because the table stores
            // references to them; run first, every stack base would be null.
            initializeCmdExpirationDictionary();
        }

        private void initializeCmdExpirationDictionary()
        {
            // Keys are upper-case. timerExpirationDelayIn_MS upper-cases its argument, but the
            // peek, pop and set methods compare the name exactly.
            CmdExpirationDictionary = new Dictionary<string, expirationStack>()
            {
                { "VER",             new expirationStack(default_5Sec_Delay_Permanent)},
                { "VERSS",           new expirationStack(default_5Sec_Delay_Permanent)},
                { "MAX",             new expirationStack(default_5Sec_Delay_Permanent)},
                { "AUX",             new expirationStack(default_5Sec_Delay_Permanent)},
                { "STATUS",          new expirationStack(default_5Sec_Delay_Permanent)},
                { "GETSPD",          new expirationStack(default_5Sec_Delay_Permanent)},

                { "SETSPD",          new expirationStack(default_5Sec_Delay_Permanent)},
                { "GETDEVICESTRPARAM",new expirationStack(default_5Sec_Delay_Permanent)},
                { "GETDEVICEPARAM",  new expirationStack(default_5Sec_Delay_Permanent)},
                { "SETDEVICEPARAM",  new expirationStack(default_5Sec_Delay_Permanent)},

                { "FC_SOL",          new expirationStack(default_5Sec_Delay_Permanent)},
                { "PN",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "PF",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "PMP",             new expirationStack(default_5Sec_Delay_Permanent)},
                { "PMPSPD",          new expirationStack(default_5Sec_Delay_Permanent)},
  
                { "GETPOS",          new expirationStack(default_5Sec_Delay_Permanent)},
                { "IN",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "SX",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "RX",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "SN",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "GETINJO",         new expirationStack(default_5Sec_Delay_Permanent)},
                { "SETINJO",         new expirationStack(default_5Sec_Delay_Permanent)},
                { "INJ_GET",         new expirationStack(default_5Sec_Delay_Permanent)},
                { "INJ_SET",         new expirationStack(default_5Sec_Delay_Permanent)},
 
                { "COLOR",           new expirationStack(default_5Sec_Delay_Permanent)},
                { "SETTIMEOUT",      new expirationStack(default_5Sec_Delay_Permanent)},
                { "ENREAD",          new expirationStack(default_5Sec_Delay_Permanent)},
                { "VIALPICK",        new expirationStack(default_5Sec_Delay_Permanent)},
                { "VIALPLACE",       new expirationStack(default_5Sec_Delay_Permanent)},
                
                { "GRP",             new expirationStack(default_5Sec_Delay_Permanent)},
                { "RA",              new expirationStack(default_5Sec_Delay_Permanent)},
                { "RES ALL",         new expirationStack(default_5Sec_Delay_Permanent)},
                { "LASTERR",         new expirationStack(default_5Sec_Delay_Permanent)},                 
 
                { "ABS",             new expirationStack(secs_20_Permanent)},
                { "ABSXY",           new expirationStack(secs_15_Permanent)},
                { "ABSX",            new expirationStack(secs_15_Permanent)},
                { "ABSY",            new expirationStack(secs_15_Permanent)},
                { "ABSZ",            new expirationStack(secs_15_Permanent)},
                { "ABSW",            new expirationStack(secs_15_Permanent)},

                { "DOWN",            new expirationStack(secs_10_Permanent)},
                { "HRDOWN",          new expirationStack(secs_10_Permanent)},
                { "SET DOWN",        new expirationStack(secs_10_Permanent)},
                { "WDOWN",           new expirationStack(secs_10_Permanent)},
                
                { "ERRORDUMP",       new expirationStack(secs_15_Permanent)},
                { "CUSTOMCMD",       new expirationStack(secs_15_Permanent)},
                { "HRABS",           new expirationStack(secs_15_Permanent)},
                
                { "HOME",            new expirationStack(secs_20_Permanent)},
                { "HOMEX",           new expirationStack(secs_20_Permanent)},
                { "HOMEY",           new expirationStack(secs_20_Permanent)},
                { "HOMEZ",           new expirationStack(secs_20_Permanent)},
                { "HOMEW",           new expirationStack(secs_20_Permanent)},
                
                { "MOV_INJ",         new expirationStack(secs_15_Permanent)},
                { "PARK",            new expirationStack(secs_15_Permanent)},
                { "WAIT",            new expirationStack(secs_15_Permanent)},
                { "RELX",            new expirationStack(secs_15_Permanent)},
                { "RELY",            new expirationStack(secs_15_Permanent)},
                { "RELZ",            new expirationStack(secs_15_Permanent)},
                { "RELW",            new expirationStack(secs_15_Permanent)},
                { "RINSE",           new expirationStack(secs_20_Permanent)},
                { "HRDNZ",           new expirationStack(secs_15_Permanent)},
                { "DNZ",             new expirationStack(secs_15_Permanent)},
                { "UPZ",             new expirationStack(secs_15_Permanent)},
                { "HRUPZ",           new expirationStack(secs_15_Permanent)},
                { "UP",              new expirationStack(secs_10_Permanent)},
                { "WUP",             new expirationStack(secs_10_Permanent)},
                { "ABSOLUTEMOVE",    new expirationStack(secs_20_Permanent)},
                { "RELATIVEMOVE",    new expirationStack(secs_20_Permanent)}
            };
        }
        /// <returns>Delay currently associated with the command specified; 0 if the command is unknown.</returns>
        internal int timerExpirationDelayIn_MS(string cmdName)
        {
            // Stays 0 when the name is not in the table or an exception is caught.
            int expirationDelay = 0;

            expirationStack delayTime = null;
            try
            {
                // A null cmdName throws here and is logged through the catch, which returns 0.
                if (CmdExpirationDictionary.TryGetValue(cmdName.ToUpper(), out delayTime) == true)
                {
                    // Worked case: after setCmdTimerTemporaryValue("ABS", 30) the ABS stack holds
                    // 30000 above its 20000 base; this read returns 30000 and pops it, and the
                    // next read returns 20000 and leaves the permanent base.
                    var peek = delayTime.cmdExpiration.Peek();
                    expirationDelay = peek.defaultDelay_inMS;
                    // The Count guard keeps a temporary base entry, such as one from the int
                    // constructor, from being removed and leaving the stack empty.
                    if (peek.permanent == false && delayTime.cmdExpiration.Count > 1 )
                        delayTime.cmdExpiration.Pop();
                }
                else if (UI_Layer.logger != null)
                    UI_Layer.logger("\nFAILED TO ACQUIRE stack pointer from cmdExpirationDictionary while acquiring cmd \"" + cmdName + "\" Timer value\n\n", EventArgs.Empty);
            }
            catch(Exception f)
            {
                // Logging is optional; with no logger set, failures are silent and only the 0
                // return shows them.
                if (UI_Layer.logger != null)
                    UI_Layer.logger("\nEXCEPTION ENCOUNTERED while acquiring cmd \"" + cmdName + "\" Timer value\n"+f.Message+"\n\n", EventArgs.Empty);
            }
            return expirationDelay;
        }

        // peek
        internal int Peek_CurrentTimerDelayAssociatedWith(string cmdName)
        {
            // Returns -1 for an unknown name, where timerExpirationDelayIn_MS returns 0. It reads
            // without popping, so a pending temporary value stays in place. The name must already
            // be upper-case, and a null name makes the dictionary throw ArgumentNullException.
            int retVal = -1;
            expirationStack eS;
            if (CmdExpirationDictionary.ContainsKey(cmdName) == true &&
                CmdExpirationDictionary.TryGetValue(cmdName, out eS) == true)
                retVal = eS.cmdExpiration.Peek().defaultDelay_inMS;
            return retVal;
        }

        // pop
        internal bool POP_CurrentTimerDelayAssociatedWith(string cmdName)
        {
            // False means the name is unknown or only the base entry remains; the base is never
            // removed.
            bool retVal = false;
            expirationStack eS;
            if (CmdExpirationDictionary.ContainsKey(cmdName) == true &&
                CmdExpirationDictionary.TryGetValue(cmdName, out eS) == true &&
                eS.cmdExpiration.Count > 1)
            {
                // Removes whatever is on top, whether temporary or permanent, so a permanent entry
                // pushed above the base can be dropped only here.
                eS.cmdExpiration.Pop();
                retVal = true;
            }
            return retVal;
        }

        // append
        internal bool setCmdTimerTemporaryValue(string cmdName, int tempDelay_IN_SECS)
        {
            bool retVal = false;
            expirationStack eS = null;
            // The product is computed before the range check; seconds above about 2147483 overflow
            // int.
            int millisSeconds = tempDelay_IN_SECS * 1000;
            // Worked case: 30 seconds becomes 30000 ms, inside 1 to MaxSecondsIn_MS, so a
            // temporary 30000 entry is pushed; 0 or negative seconds give at most 0 and are
            // rejected. The name is matched exactly, so a lower-case name returns false.
            if (TALRENIX.Mirario.ASX7x00Common.common.inRange(millisSeconds, 1, MaxSecondsIn_MS) == true &&
                CmdExpirationDictionary.ContainsKey(cmdName) == true &&
                CmdExpirationDictionary.TryGetValue(cmdName, out eS) == true )
            {
                if ( eS != null)
                {
                    // Repeated calls stack up and reads consume them newest first: pushing 30 and
                    // then 40 seconds makes the next reads return 40000, then 30000, then the base
                    // value.
                    eS.cmdExpiration.Push( new expirationDelay(millisSeconds, Temporary) );
                    retVal = true;
                }
            }
            return retVal;
        }
    }
}

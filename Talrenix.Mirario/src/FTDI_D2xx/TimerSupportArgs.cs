/*
 * Wraps an object array as EventArgs for timer events. The enum names slot positions, and several
 * names share slot 1. The indexer reads 0 for out-of-range indices and ignores out-of-range
 * writes.
 */
namespace TALRENIX.Mirario.FTDI_D2xx
{
    using System.Management;
    using System;
    using Talrenix.Mirario;

    public class TimerSupportArgs : System.EventArgs
    {
        internal enum TmrSuppArgsID
        {
            eventReason = 0,
            delay = 1,
            handlerDelegate = 2,
            pCommand = 3,

            interval = 1,
            tmrPacket = 1
        }

        internal object[]     args;
        
        internal TimerSupportArgs(object[] x) { args = x; }
        internal object this[int index] {
            get { return (index < 0 || index >= args.Length) ? 0 : args[index]; }
            set { if (index >= 0 && index < args.Length) args[index] = value; }
        }
    }
}

/*
 * Ethernet connection type on ConnectionParams: both constructors pass only the address to the
 * base, and each open, initialize and discovery method returns an empty string, the value
 * COMPort's versions use for no port opened.
 */
using TALRENIX.Mirario.RS232Comm;

namespace Talrenix.Mirario
{
    /// <summary>
    /// Ethernet Autosampler class derivative
    /// </summary>
    public class Ethernet : ConnectionParams
    {
        public Ethernet(string addr) : base(addr)
        {
        }
        public Ethernet(string addr, string verNo) : base(addr)
        {
        }

        internal override string attemptToOpenConnection(CommHandler pComm)
        {
            return string.Empty;
        }

        internal override string initializeConnection(CommHandler pComm)
        {
            return string.Empty;
        }
        internal static string GetAvailableAutosamplers()
        {
            return string.Empty;
        }
    }
}

using Talrenix.Portal;
using Talrenix.Portal.Communication;

namespace ASX_IQOQ.Models
{
    /// <summary>
    /// The serial link to one ASX autosampler: Talrenix's HardwareComs, probing ports by their
    /// VERSS reply.
    /// </summary>
    public class COMS : HardwareComs
    {
        private const int WRITE_TIMEOUT_MS = 1000;

        public COMS() : base(PLATFORM_TALRENIX)
        {
        }

        /// <summary>
        /// Sends the command with CR and returns at once; the reply gathers in Response.
        /// </summary>
        public Result Write(string command)
        {
            return Write(command, WRITE_TIMEOUT_MS);
        }
    }
}

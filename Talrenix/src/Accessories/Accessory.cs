/*
 * Base for device parts that share one HardwareComs link: each accessory reads the link's busy
 * flag and sorts reply text into failed or timed out, while subclasses may override SetBounds to
 * take limits from AccessoryData.
 */
namespace Talrenix.Accessories
{
    using Talrenix.Portal.Communication;
    using Error_Codes;
    using Data;


    public abstract class Accessory
    {

        private HardwareComs _hardwareComs;

        internal HardwareComs HardwareComs 
        { 
            get { return _hardwareComs; }
            set { _hardwareComs = value; }
        }

        /// <summary>
        /// True while a HardwareComs Write that waits for a reply is running; it needs HardwareComs
        /// to have been set.
        /// </summary>
        public bool Active { get { return HardwareComs.BusyFlag; } }

        public bool InErrorState { get; set; }

        public bool OnDeck { get; set; }

        public Accessory(HardwareComs hardwareComs)
        {
            if (hardwareComs != null)
                HardwareComs = hardwareComs;
        }

        internal bool IsResponseError(string cmdRsp) => 
            cmdRsp.Contains("Error") || 
            cmdRsp.Contains("ERROR") || 
            cmdRsp.Contains("The write timed out.") || 
            string.IsNullOrWhiteSpace(cmdRsp) ||
            SyringeStatus.HasError(SyringeStatus.GetStatusChar(cmdRsp));

        internal bool ResponseTimedOut(string cmdRsp) => cmdRsp.Contains("The write timed out.");

        internal virtual void SetBounds(AccessoryData accessoryData)
        {

        }
    }
}

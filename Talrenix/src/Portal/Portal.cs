/*
 * Front object for one autosampler connection: the constructor turns the chosen model into a
 * platform code for a single HardwareComs, and Open hands that same HardwareComs to a new set of
 * accessory objects before opening the port on a worker thread. The accessories therefore share
 * one serial link and one busy flag. Close shuts the link the same way, and BroadcastMessage
 * raises notices through this object's own Messaging event, separate from the one on HardwareComs.
 */
namespace Talrenix.Portal
    {
    using Accessories;
    using Communication;
    using Hardware.Framework.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class Portal : IAccessories
    {
        public enum AutosamplerModel
        {
            Aquila,
            Talrenix,
            Any
        }

        private Dictionary<AutosamplerModel, string> PlatformByModel =
            new Dictionary<AutosamplerModel, string>() {
                {AutosamplerModel.Aquila, HardwareComs.PLATFORM_AQUILA },
                {AutosamplerModel.Talrenix, HardwareComs.PLATFORM_TALRENIX },
                {AutosamplerModel.Any, HardwareComs.PLATFORM_ALL_TALRENIX }
        };


        private HardwareComs _hardwareComs;

        private Autosampler _autosampler;

        private FlexFluidics _flexFluidics;

        private Gripper _gripper;

        private Pump _pump;

        private Syringe _syringe;

        private Balance _balance;

        private Vortexer _vortexer;

        private AutosamplerModel SelectedAutosamplerModel { get; set; }

        public HardwareComs HardwareComs { get { return _hardwareComs; } }

        public bool BusyComs { get { return HardwareComs.BusyFlag; } }

        /// <summary>
        /// Each read runs a full scan, opening and probing every COM port, and finds nothing while
        /// this connection is open.
        /// </summary>
        public List<string> PortNames { get { return HardwareComs.SeekValidPortNames(); } }

        public bool IsPortOpen { get { return HardwareComs.IsPortOpen; } }

        public Autosampler Autosampler { get { return _autosampler; } }

        public FlexFluidics FlexFluidics { get { return _flexFluidics; } }

        public Gripper Gripper { get { return _gripper; } }

        public Pump Pump { get { return _pump; } }

        public Syringe Syringe { get { return _syringe; } }

        public Balance Balance { get { return _balance; } }

        public Vortexer Vortexer { get { return _vortexer; } }

        public event EventHandler Messaging;

        public Portal(AutosamplerModel autosamplerModel)
        {
            SelectedAutosamplerModel = autosamplerModel;
            // All three enum values are in the map, so null arises only for a value cast from an
            // unlisted number.
            string model = PlatformByModel.ContainsKey(autosamplerModel) ? 
                                     PlatformByModel[autosamplerModel] :
                                     null;
            _hardwareComs = new HardwareComs(model);
        }

        public async Task<bool> Open(string comPort)
        {
            // The accessories are rebuilt on every Open call, even if the port then fails to open;
            // the Syringe also receives this Portal.
            _autosampler = new Autosampler(_hardwareComs);
            _pump = new Pump(_hardwareComs);
            _syringe = new Syringe(_hardwareComs, this);
            _flexFluidics = new FlexFluidics(_hardwareComs);
            _gripper = new Gripper(_hardwareComs);
            _balance = new Balance(_hardwareComs);
            _vortexer = new Vortexer(_hardwareComs);

            await Task.Run(() =>
            {
                _hardwareComs.Open(comPort, true);
            });
            // Reports whether the port is open after the attempt; failure details arrive only as a
            // Messaging notice from HardwareComs.
            return _hardwareComs.IsPortOpen;
        }

        public async Task<bool> Close()
        {
            await Task.Run(() =>
            {
                _hardwareComs.Close(true);
            });
            // Returns the port state after closing, so false means the close succeeded.
            return _hardwareComs.IsPortOpen;
        }

        public void BroadcastMessage(EventArgs e) => Messaging?.Invoke(this, e);
    }

    public class BroadCastEventArgs : EventArgs
    {
        public enum BroadCastTopics
        {
            DisableGrid,
            GetDeviceInfo,
            GetMaxCoordinates,
            UpdateReady1,
            UpdateReady2,
            CloseComs,
            Log,
            PrepShutDown,
            AlignmentZoneSelectionChanged,
            LiquidLevelDetecton,
            UpdateFileCollection,
            ASXPlatformChanged,
            SyringeStatusError,
            PopulateZone,
            Error
        }

        public BroadCastTopics Topic { get; set; }
        public bool State { get; set; }
        public string BroadcastMessage { get; set; }
    }
}

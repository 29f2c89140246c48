using Talrenix.WPF.MVVM;
using Talrenix.Portal;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ASX_IQOQ.Models;

namespace ASX_IQOQ.ViewModels
{
    /// <summary>
    /// Lists the autosampler ports, opens the chosen one and shows the qualification view model
    /// that fits the connected unit.
    /// </summary>
    public class MainViewModel : ViewModel
    {
        private const string VERSS = "VERSS";
        private const string OILS = "OILS";

        private readonly COMS _coms = new COMS();
        private List<string> _ports = new List<string>();
        private string _selectedPort;
        private ASXViewModel _unit = new Blank(null);
        private string _status = "Not connected";

        public List<string> Ports { get => _ports; set => SetProperty(ref _ports, value); }

        public string SelectedPort { get => _selectedPort; set => SetProperty(ref _selectedPort, value); }

        public ASXViewModel Unit { get => _unit; set => SetProperty(ref _unit, value); }

        public string Status { get => _status; set => SetProperty(ref _status, value); }

        public ICommand FindPortsCommand { get { return new RelayCommand(FindPorts); } }

        public ICommand ConnectCommand { get { return new RelayCommand(Connect); } }

        /// <summary>
        /// The window calls this once it has loaded.
        /// </summary>
        public override void OnLoad()
        {
            FindPorts();
        }

        /// <summary>
        /// Probing opens each port in turn, so the link is closed first.
        /// </summary>
        private async void FindPorts()
        {
            Unit = new Blank(null);
            Status = "Searching for autosamplers";
            Ports = await Task.Run(() => { _coms.Close(false); return _coms.SeekValidPortNames(); });
            SelectedPort = Ports.Count > 0 ? Ports[0] : null;
            Status = Ports.Count + " autosampler(s) found";
        }

        private async void Connect()
        {
            string verss = string.Empty;
            bool solenoid = false;
            await Task.Run(() =>
            {
                _coms.Close(false);
                if (_coms.Open(SelectedPort, false))
                {
                    _coms.Write(VERSS, 1000, out verss);
                    // Only a 5x0 unit is asked whether a solenoid is fitted.
                    solenoid = IdentifyAutosampler.is560Series(verss) && new IQOQ_ManualControl(_coms).IsSolenoidPresent;
                }
            });
            Unit = ForUnit(_coms, verss, solenoid);
            Status = _coms.IsPortOpen ? SelectedPort + ": " + verss.Trim() : "Not connected";
        }

        /// <summary>
        /// Sets the report's unit flags from the VERSS reply and picks the view model. A unit that
        /// fits no model is disconnected.
        /// </summary>
        internal static ASXViewModel ForUnit(COMS coms, string verss, bool solenoid)
        {
            IQOQ_ManualControl.is560Family = IdentifyAutosampler.is560Series(verss);
            IQOQ_ManualControl.hasSolenoid = IQOQ_ManualControl.is560Family && solenoid;

            if (IQOQ_ManualControl.is560Family)
                return solenoid ? new ASX5x0_Solenoid(coms) : (ASXViewModel)new ASX5x0(coms);
            if ((IdentifyAutosampler.is7400(verss) || IdentifyAutosampler.is7600(verss)) && verss.ToUpperInvariant().Contains(OILS))
                return new ASX7x00_Oils(coms);
            if (IdentifyAutosampler.is7x00Series(verss))
                return new ASX7x00(coms);

            coms.Close(false);
            return new Blank(coms);
        }
    }
}

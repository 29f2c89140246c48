using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Management;

namespace TALRENIX.Mirario.ASX7x00.VCP_descriptorSpace
{

    public class COMPortDescriptor
    {
        private Regex Com0Com = new Regex("com0com"),
            PortName = new Regex(@"Win32_SerialPort.DeviceID=""(?<comPort>[^""]+)"),
            altName = new Regex(@"COM\d{1,3}");

        public List<String> VCPs { get; private set; }
        public List<String> serialPorts { get; private set; }

        /// <summary>
        /// checks existing serial COM ports, pairs, VCPs or this that exist semi-properly
        /// if that COM port is seen to be connected to Windoze
        /// </summary>

        private ManagementObjectCollection pManagementObjects;
        private ManagementObjectSearcher pSearcher;


        private Match COMPortName;
        private String COMname;
        private String txtStg;



        /// <summary>
        /// The constants are joined into one alternation; each later piece begins with '|' so the
        /// concatenation forms alternatives.
        /// </summary>
        private const string rgxCom0Com = @"com0com - bus for serial port pair emulator 0 \(COM\d{1,3} <-> COM\d{1,3}\)", //e.g. pair emulator 0 (COM5 <-> COM6)
            rgxCom0ComV2 = @"|com0com - serial port emulator \(COM\d{1,3}\)", //for V2.x.x.x com0com
            rgxFTDI = @"|USB Serial Port \([\d\w]+\)", //e.g.   USB Serial Port (COM9)
            rgxProlific = @"|Prolific USB-to-Serial Comm Port \([\d\w]+\)", //e.g. Prolific USB-to-Serial Comm Port (COM4)
            rgxCOM1 = @"|Communications Port \([\d\w]+\)";//e.g. Communications Port (COM1)
        private const string anyCOM = @"COM\d+";


        #region COM_managementObject_SearcherArtifacts
        /// <summary>
        /// com0com is a custom piece of software whose driver installs software-based VCPs for architectures (including 64 bit)
        /// rgxCom0ComlV2 takes into account the fact that for com0Com V2.x.x.x, the second (or higher terminal, if these exist) 
        /// pair shows up in the options control panel as simply serial port emulator (rather than 
        /// bus for serial port pair emulstor n, where n is 0..255, as for V 1.x.x.x.x)
        /// </summary>
        private Regex
            pair = new Regex(rgxCom0Com + rgxCom0ComV2 + rgxFTDI + rgxProlific + rgxCOM1),
            SerialPortDetector = new Regex(anyCOM); //i.e. COM followed by lots of digits
        #endregion
        public COMPortDescriptor()
        {
            VCPs = new List<String>();
            serialPorts = new List<string>();
            // Only devices reporting no configuration error are enumerated.
            pSearcher = new ManagementObjectSearcher("Select *from Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            pManagementObjects = pSearcher.Get();

            // Any enumeration failure ends the scan quietly, leaving whatever ports were found up
            // to that point.
            try
            {
                foreach (ManagementObject pm in pManagementObjects)
                {
                    if ((COMPortName = pair.Match(txtStg = pm.GetText(TextFormat.CimDtd20))).Success)
                    {
                        // For a pair this holds the whole description with both port names, so
                        // VCPs stores descriptions rather than bare port names.
                        COMname = COMPortName.Groups[0].Value; //the whole matched description, e.g. "... (COM9 <-> COM13)" or "USB Serial Port (COM9)"
                        // The combined pattern also matches com0com V2 "serial port emulator
                        // (COMx)" entries, so com0com must be tested first to keep them out of
                        // serialPorts.
                        if (Com0Com.IsMatch(txtStg)) //this has to come first, as v2.x.x.x installations show up as serial port emulator (COMx), which ALSO gets snagged
                        //so, it's important to distinguish this case, right here, first off
                        {
                            //this managementObject points to a correctly installed (legit) com0com device

                            VCPs.Add(COMname);
                        }

                        else //this is a regular, installed and legit serial port
                        {
                            // Only the first COMn in the description is kept, e.g. "USB Serial
                            // Port (COM9)" gives "COM9".
                            serialPorts.Add(SerialPortDetector.Match(COMname).Value);

                        }
                    }

                }


            }
            catch (Exception)
            {
            }

        }

    }

}

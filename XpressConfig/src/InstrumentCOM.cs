using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Talrenix.WPF.Framework;
using XpressConfig.Properties;

using Talrenix.XML.XElementExtensionMethods;
using static Talrenix.XML.XElementExtensionMethods.XElementExtensionMethods;

namespace XpressConfig
{
    /// <summary>
    /// Establishes and sustains communications with the Xpress instrument through the COM ports.
    /// At this point no filtering is taking place for the type of instrument making a connection
    /// so it is assumed at this point that only an Xpress instrument can connect using this app.
    /// </summary>
    public class InstrumentCOM
    {
        /// <summary>
        /// Only names of the form COM1 to COM9999 are probed.
        /// </summary>
        const string Comport_RegexString = "^COM\\d{1,4}$";
        const string CARRIAGE_RETURN = "\r";

        const string PORTS = "Ports";
        const string TOOL_TYPE = "Xpress";

        private SerialPort serialPort;
        private StringBuilder stringBuilder;

        private Regex CommPortCandidate;

        public bool BusyFlag { get; set; }
        public string Response
        {
            get
            {
                lock (stringBuilder)
                {
                    return stringBuilder.ToString();
                }
            }
        }

        public List<String> PortNames { get; set; }

        public bool IsPortOpen
        {
            get { return serialPort.IsOpen; }
        }

        private XDocument xdoc;

        private XDocument Xdoc
        {
            get { return xdoc; }
            set { xdoc = value; }
        }

        // ========================================================================
        /// <summary>
        /// Class Constructor.  Declares a new stringBuilder, sets the RegEx pattern for COM# and seeks the valid port names.
        /// </summary>
        public InstrumentCOM()
        {
            PortNames = new List<String>();
            serialPort = new SerialPort();
            stringBuilder = new StringBuilder();
            CommPortCandidate = new Regex(Comport_RegexString);

            // Probing opens every candidate port. Each successful open also rewrites the recently
            // used ports file, as long as it has already been loaded.
            SeekValidPortNames();
        }

        // ========================================================================
        public string LastUsedComPort()
        {
            var LastUsedComPort = string.Empty;
            try
            {
                // When several entries exist, the last Ports element wins. A missing file leaves
                // Xdoc null, the exception is caught, and the result is empty.
                var items = from item in Xdoc.Descendants(PORTS)
                            select new
                            {

                                port = item.Element(TOOL_TYPE).ElementValueNull(),
                            };
                foreach (var item in items)
                {
                    LastUsedComPort = item.port;
                }
            }
            catch
            {
                LastUsedComPort = string.Empty;
            }

            return LastUsedComPort;
        }

        // ========================================================================
        private void UpdateComUsed(string comPort)
        {
            if (Xdoc != null)
            {
                // All Xpress entries are removed before the new one is added. This assumes the
                // root element is Ports; otherwise Element returns null and the update is skipped.
                try
                {
                    Xdoc.Descendants(TOOL_TYPE)
                        .Select(item => item)
                        .Remove();

                    Xdoc.Element(PORTS).Add(
                        new XElement(TOOL_TYPE, comPort));

                    Xdoc.Save(FilePathProvider.ToRecentlyUsedComs);
                }
                catch
                {
                }
            }
        }

        // ========================================================================
        /// <summary>
        /// Collects every COM port of the serial device that can be opened,
        /// and loads the recently used ports file if it isn't loaded yet.
        /// A port open at the time is closed for the probing and opened again after it.
        /// </summary>
        public void SeekValidPortNames()
        {

            List<String> newPorts = new List<string>();
            string connectedPort = serialPort.IsOpen ? serialPort.PortName : null;
            Close();

            foreach (var serialPortName in System.IO.Ports.SerialPort.GetPortNames())
            {
                if (CommPortCandidate.IsMatch(serialPortName))
                {
                    var result = Open(serialPortName);

                    // Register the port if it could be opened.
                    if ((bool)result)
                    {
                       newPorts.Add(serialPortName);
                       Close();
                    }
                }
            }

            if (Xdoc == null)
            {
                try
                {
                    Xdoc = XDocument.Load(FilePathProvider.ToRecentlyUsedComs);
                }
                catch
                {
                    Xdoc = null;
                }
            }

            PortNames = newPorts;
            if (connectedPort != null)
            {
                Open(connectedPort);
            }
        }

        // ========================================================================
        public Result Open(string portName)
        {
            if (serialPort.IsOpen)
            {
                // A second Open while a port is open fails and leaves the current port in use.
                return Resources.InstCOM_COMsAlreadyEstablished + serialPort.PortName;
            }

            try
            {
                // The connection is fixed at 9600 baud, with the SerialPort defaults of 8 data
                // bits, no parity and one stop bit.
                serialPort = new SerialPort(portName, 9600);
                serialPort.DataReceived += ResponseHandler;
                serialPort.Open();

                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
            }
            catch (UnauthorizedAccessException e)
            {
                return e.Message;
            }
            catch (ArgumentException a)
            {
                return a.Message;
            }
            catch (System.IO.IOException i)
            {
                return i.Message;
            }

            UpdateComUsed(portName);
            // The port is recorded as recently used before this returns, including during probing.
            return serialPort.IsOpen;
        }

        // ========================================================================
        public void Close()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        // ========================================================================
        /// <summary>
        /// Returns an indicator to some output condition associated with a command being applied to the Xpress Serial COM Device 
        /// </summary> 
        public Result Write(string command) 
        { 
            // The buffer is cleared before each send, so Response holds only the reply to the
            // latest command.
            lock (stringBuilder)
            {
                stringBuilder.Clear();
            }

            if (serialPort.IsOpen)
            {
                try
                {
                    // Stale bytes are discarded so an earlier late reply cannot be mixed into this
                    // command's response.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    serialPort.Write(command + CARRIAGE_RETURN);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
            else
            {
                //do nothing, since a recent communication error was found.  Allow Async methods to write messages.
                Close();
                return Resources.InstCOM_COMsLost;
            }
            return true;
        }

        // ========================================================================
        /// <summary>
        /// Handles the delegated response message from the serial port & transfers it into the stringbuilder holding the entire hardware response.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ResponseHandler(object sender, SerialDataReceivedEventArgs args)
        {
            // This runs on a serial port worker thread while the caller polls Response, so
            // access to the StringBuilder is locked.
            var data = serialPort.ReadExisting();
            lock (stringBuilder)
            {
                stringBuilder.Append(data);
            }
        }

    }// public class Instrument
}

/*
 * Connects to an autosampler over a USB serial port, identifies its model from the VERSS reply and
 * holds the unit's settings in Data. Connect opens the device and GetDeviceInfo queries the
 * version, serial number, travel limits and options; a subclass is then chosen by type, and each
 * subclass supplies the ordered Commands list that Read and Write walk through SendAll. Every
 * exchange goes through Send, which joins parameters with dashes and turns replies starting with
 * "Error" into error results. Pump state is tracked locally in PumpState, and Disconnect uses it
 * to switch pumps off before the device is disposed.
 */
using Talrenix.Mirario;
using Talrenix.WPF;
using Talrenix.WPF.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ASX_Config.Models
{
    public abstract class ASX
	{
		/// <summary>
		/// Matches the version reply of the non-OILS units: a model group, optional extra words,
		/// "V", a three-part version group, an optional single character, then a date in
		/// day-month-year or month-day-year form.
		/// </summary>
		private static readonly string ASX_560_VERSS_PATTERN = "TALRENIX Technologies (?<model>(ASX-(140|280|560)|XLR-860) (.*\\s)?)V (?<version>\\d+\\.\\d+\\.\\d+) (\\w )?(\\d{1,2}[-/](\\d{1,2}|[A-Z]{3})[-/]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4}).*";
		/// <summary>
		/// Same shape as the pattern above, but the model must end in "OILS"; GetDeviceInfo tries
		/// this pattern first.
		/// </summary>
		private static readonly string OILS_VERSS_PATTERN = "TALRENIX Technologies (?<model>ASX-(7400|7600) OILS) V (?<version>\\d+\\.\\d+\\.\\d+) (\\w )?(\\d{1,2}[-/](\\d{1,2}|[A-Z]{3})[-/]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4}).*";
        private static readonly Regex ASX560Regex = new Regex( ASX_560_VERSS_PATTERN, RegexOptions.IgnoreCase );
        private static readonly Regex ASX7x00Regex = new Regex( OILS_VERSS_PATTERN, RegexOptions.IgnoreCase );

        private const string PORTS = "Ports";
        private const string TOOL_TYPE = "ASX";
        private const string MODEL_GROUP_NAME = "model";
        private const string VER_NUM_GROUP_NAME = "version";
        /// <summary>
        /// Both date alternatives from the version patterns, reused to pull the date out of the
        /// text that follows the version.
        /// </summary>
        private const string DATE_PATTERN = "(\\d{1,2}[-/](\\d{1,2}|[A-Z]{3})[-/]\\d{2,4}|[A-Z]{3}\\s+\\d{1,2}\\s+\\d{2,4})";

        /// <summary>
        /// XML file under the shared application-data folder that holds the last port for each tool
        /// type inside a Ports root.
        /// </summary>
        public static string ToRecentlyUsedComs = $"{ Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) }\\Zenritro TALRENIX\\ASX Dashboard\\DashbordPorts.xml";
        
        public ASXInfo Info;
        public ASXData Data;
        public bool Connected { get; private set; }
        /// <summary>
        /// Index 0 is the single pump or pump 1, and index 1 is pump 2; an entry changes only when
        /// a pump command succeeds.
        /// </summary>
        public bool[] PumpState { get; private set; } = new bool[ 2 ];

        private Device Device;
        private bool CancelOperation;

        protected abstract ASXGetSetCommand[] Commands { get; }
        
        /// <summary>
        /// Every construction records this device's port as the last used one.
        /// </summary>
        public ASX( Device device, ASXInfo info )
		{
			Device = device;
			Info = info;

			UpdateComUsed( device.PortName );
		}

		/// <summary>
		/// Lists what Connect opens: the FTDI boards, and the serial ports none of them claims.
		/// HID and DFU boards are left out (they need the DFU tool, which this program does not ship).
		/// </summary>
		public static IEnumerable<IUSBDevice> Refresh()
		{
			var usbDevices = USBDeviceManager.EnumerateFTDI().ToList();
			// Serial ports whose name matches an enumerated USB board are dropped before the
			// union, so each port is listed once.
			return USBDeviceManager.EnumerateRS232().Where( x => usbDevices.All( y => x.PortName != y.PortName ) ).Union( usbDevices ).ToList();
		}
		
		/// <summary>
		/// Returns an error text instead of throwing; an unsupported unit, or a failure once the
		/// device exists, has its device disposed before returning.
		/// </summary>
		public static Result<ASX, string> Connect( IUSBDevice info )
		{
			Device device = null;
			try
			{
				device = Device.Create( info );
				// Five-second reply timeout; TestAxisSpeed raises it temporarily for slow moves.
				device.Timeout = 5 * 1000;
				device.Open();
				
				var asxInfo = GetDeviceInfo( device );

				// Result converts implicitly: returning an ASX gives success, and returning a
				// string gives the error text.
				switch(asxInfo.Type)
				{
					case ASXType.ASX560: return new ASX560( device, asxInfo );
					case ASXType.ASX7x00: return new ASX7x00( device, asxInfo );
				}
				device.Dispose();

				return "Unsupported device platform";
			}
			catch( Exception ex )
			{
				device?.Dispose();
				return ex.Message;
			}
		}
		/// <summary>
		/// Removes every ASX element in the file and adds one holding comPort under the Ports root;
		/// a missing file or root, or any other failure, is ignored and nothing is saved.
		/// </summary>
		private static void UpdateComUsed( string comPort )
		{
			try
			{
				var doc = XDocument.Load( ToRecentlyUsedComs );
				doc.Descendants( TOOL_TYPE ).Select( item => item ).Remove();
				doc.Element(PORTS).Add( new XElement( TOOL_TYPE, comPort ) );
				doc.Save( ToRecentlyUsedComs );
			}
			catch
			{
			}
		}

		public static string LastUsedComPort()
		{
			string comPort = string.Empty;
			try
			{
				// Reads the ASX child of the first Ports element; any load or lookup failure
				// yields an empty string.
				comPort = XDocument.Load( ToRecentlyUsedComs ).Descendants( PORTS ).Select( item => item.Element(TOOL_TYPE)?.Value ).First();
			}
			catch
			{
				comPort = string.Empty;
			}

			return comPort;
		}

		public void Disconnect()
		{
			// Pumps left running are switched off before the port is closed, while commands can
			// still be sent.
			if( PumpState[ 0 ] ) {

				SetPump( false );
				SetPump(1, false);
			}
			if( PumpState[ 1 ] ) {

				SetPump( 2, false );
			}

			Connected = false;
			if( Device != null)
			{
				Device.Dispose();
				Device = null;				
			}
			// Info and Data are reset, so values from this unit do not linger after disconnect.
			Info = default(ASXInfo);
			Data = default(ASXData);
		}

		public Result Read()
		{
			return SendAll( false );
		}
		
		public Result Write()
		{
			return SendAll( true );
		}

		/// <summary>
		/// Moves the unit at the speeds currently held in Data without storing them permanently,
		/// then restores the unit's previous speeds.
		/// </summary>
		public void TestAxisSpeed()
		{
			// These are the edited values in Data; the GETSPD read below overwrites Data with the
			// unit's present speeds, which are kept as testXY and testZW.
			var originalXY = Data.AxisSpeedXY;
			var originalZW = Data.AxisSpeedZW;

			Send( new SPD( false ) );

			var testXY = Data.AxisSpeedXY;
			var testZW = Data.AxisSpeedZW;
			var originalTimeout = Device.Timeout;
			
			Data.AxisSpeedXY = originalXY;
			Data.AxisSpeedZW = originalZW;
			
			// Sends the edited speeds with SPD(false), whose last parameter is 0.
			Send( new SPD( false ), true );

			// Longer timeout for the motion commands; it is restored before the final speed write.
			Device.Timeout = 30 * 1000;
			
			Send("UP");
			Send("ABSXY", Info.XLimit, Info.YLimit);
			Send("ABSZ", Info.ZLimit * 100);
			Send("HOME");

			// Puts the unit's earlier speeds back, then restores Data to the edited values so the
			// view still shows them.
			Data.AxisSpeedXY = testXY;
			Data.AxisSpeedZW = testZW;
			Device.Timeout = originalTimeout;
			Send( new SPD( false ), true );

			Data.AxisSpeedXY = originalXY;
			Data.AxisSpeedZW = originalZW;
		}

		public Result SetPump(bool on)
		{
			bool success = false;
			if( on ) {

				// The pump speed is written first; if that write fails, the pump is not started.
				var pspdResult = Send( new PSPD( false ), true );
				
				if( pspdResult.IsError ) {

					return $"Error writing pump speed. {pspdResult.Error}";
				}

				success = !Send( "PN" ).IsError;
			}
			else {

				success = !Send( "PF" ).IsError;
			}

			// PumpState changes only on success, so it mirrors what the unit accepted.
			if( success ) {

				PumpState[ 0 ] = on;
			}
			else {

				return "Error changing pump state.";
			}

			return true;
		}

		public Result SetPump(int index, bool on)
		{
			bool success = false;
			if( on ) {

				var pspdResult = Send( new PSPD( false, index ), true );
				if( pspdResult.IsError ) {

					return $"Error writing pump speed. {pspdResult.Error}";
				}

				success = !Send( "PN", index ).IsError;
			}
			else {

				success = !Send( "PF", index ).IsError;
			}

			if( success ) {

				// index must be 1 or 2; PumpState has two entries, so any other value throws.
				PumpState[ index - 1 ] = on;
			}
			else {

				return "Error changing pump state.";
			}

			return true;
		}

		/// <summary>
		/// Returns an Unsupported info when VERSS fails or matches neither pattern; later queries
		/// that fail leave their "N/A" or 0 defaults.
		/// </summary>
		private static ASXInfo GetDeviceInfo(Device device)
		{
			ASXType type;
			string serial = "N/A";
			string model = "N/A";
			string platform = "N/A";
			string version = "N/A";
			string date = "N/A";
			int xlimit = 0;
			int ylimit = 0;
			int zlimit = 0;
			bool hasDualRinse = false;
			bool hasSampleAvoidance = false;

			var result = Send(device, "VERSS" );
			if( !result.IsError ) {

				var match = ASX7x00Regex.Match( result.Value );
				if( match.Success ) {

					type = ASXType.ASX7x00;
					version = match.Groups[ VER_NUM_GROUP_NAME ].Value;
					model = match.Groups[ MODEL_GROUP_NAME ].Value;
				}
				else {

					match = ASX560Regex.Match( result.Value );
					if( match.Success )
					{

						type = ASXType.ASX560;
						version = match.Groups[ VER_NUM_GROUP_NAME ].Value;
						model = match.Groups[ MODEL_GROUP_NAME ].Value;

					}
					else {
						return new ASXInfo( ASXType.Unsupported );
					}
				}

				// Both patterns end with the date after the version.
				date = Regex.Match( result.Value.Substring( match.Groups[ VER_NUM_GROUP_NAME ].Index ), DATE_PATTERN, RegexOptions.IgnoreCase ).Value;
			}
			else {
				return new ASXInfo( ASXType.Unsupported );
			}

			result = Send( device, "GETDEVICESTRPARAM", 3 );
			if( !result.IsError ) {

				serial = result.Value;
			}

			result = Send( device, "MAX" );
			if( !result.IsError ) {

				// Example: the reply "X=250 Y=180 Z=120" gives limits of 250, 180 and 120; a field
				// that does not parse stays 0.
				var match = Regex.Match( result.Value, "X=(.+?) Y=(.+?) Z=(.+)" );
				if(match.Success) {

					int.TryParse( match.Groups[ 1 ].Value, out xlimit );
					int.TryParse( match.Groups[ 2 ].Value, out ylimit );
					int.TryParse( match.Groups[ 3 ].Value, out zlimit );
				}
			}

			var drResult = Send( device, "GETDR" );
			// Whether an option is present is judged by whether its query is answered without an
			// error.
			hasDualRinse = !drResult.IsError;

			var saResult = Send( device, "GETSA" );
			hasSampleAvoidance = !saResult.IsError;

			// GETDEVICESTRPARAM-1 is the platform, -2 the device type and -3 the serial number.
			result = Send( device, "GETDEVICESTRPARAM", 1 );
			if( !result.IsError ) {

				platform = result.Value;
			}

			return new ASXInfo( type, model, platform, version, date, serial, xlimit, ylimit, zlimit, hasDualRinse, hasSampleAvoidance );
		}

        /// <summary>
        /// Parameters are appended with dashes, so ("GETDEVICESTRPARAM", 3) sends
        /// "GETDEVICESTRPARAM-3". A reply beginning with "Error" is returned as an error result
        /// carrying that text, and any other reply becomes a success value.
        /// </summary>
        private static ResultString Send(Device device, string command, params object[] parameters)
		{
			string str = command;
			if( parameters != null && parameters.Length != 0 )
			{
				str = str + "-" + string.Join("-", parameters);
			}
			string input = device.SendCommand( str );
			if( input.StartsWith("Error") )
			{
				return new ResultString( input, true );
			}
			return input;
		}

		private ResultString Send( string command, params object[] parameters ) {

			return Send(Device, command, parameters);
		}

		/// <summary>
		/// With set, the parameters are built from Data and sent. Otherwise the get reply is split
		/// on commas and handed to GetData, which fills Data by reference; Data is updated only
		/// after a successful get.
		/// </summary>
		private ResultString Send( ASXGetSetCommand command, bool set = false )
		{
			if( set ) {

				return Send( command.SetCommand, command.SetParameters(ref Data) );
			}

			var getResult = Send( command.GetCommand, command.GetParameters );
			if( !getResult.IsError ) {

				command.GetData( getResult.Value.Split(new [] { ',' }), ref Data );
			}

			return getResult;
		}

		/// <summary>
		/// Sends the commands in Commands order and gathers failures into one message, with one
		/// bullet per failed command and its error indented below. Failures of commands marked
		/// IgnoreError are left out, and success is returned only when nothing was gathered.
		/// </summary>
		private Result SendAll( bool set )
		{
			var error = new StringBuilder();

			// Cleared before the loop; if it is found set after a command, the loop stops and
			// returns only that command's error.
			CancelOperation = false;
			foreach( var command in Commands ) {

				var result = Send( command, set );

				if( CancelOperation ) {

					CancelOperation = false;

					return result.Error;
				}

				if(result.IsError && !command.IgnoreError) {

					if(error.Length > 0 ) {

						error.Append('\n');
					}

					error.Append( "•" + "  " ).Append( command.Description ).Append( "\n" + "      " ).Append( result.Error );
				}
			}

			if( error.Length > 0 ) {

				return error.ToString();
			}

			return true;
		}
	}
}

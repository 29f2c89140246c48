using System;
using System.Collections.Generic;

namespace Talrenix.Mirario
{
	/// <summary>
	/// Context in which to operate during device enumeration/discovery requests.
	/// </summary>
	public class DeviceContext
	{
		/// <summary>
		/// Dictionary of tags to attach arbitrary data or actionable callbacks.
		/// </summary>
		/// <remarks>
		/// USBDeviceManager tag keys and expectations:
		/// IFTDI_GEN (Func[IFTDI]) - FTDI device generator (default to local FTDI port)
		/// </remarks>
		public IDictionary<string, object> Tags = new Dictionary<string, object>();
	}
}

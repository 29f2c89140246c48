/*
 * Holds one parameter query: its command, description and device reply; blank or whitespace input
 * is stored as an empty string.
 */
namespace ASX_Log_Extractor.Models
{
	internal class DeviceParamItemData
	{
		public string DeviceParam { get; private set; }
		public string ParamDesc { get; private set; }
		private string response;
		public string Response
		{
			get { return response;}
			set
			{
				response = !string.IsNullOrWhiteSpace(value) ? value : string.Empty;
			}
		}

		/// <summary>
		/// Leaves DeviceParam null, which the report code treats as a message-only entry.
		/// </summary>
		public DeviceParamItemData() { }

		public DeviceParamItemData(string deviceParam, string paramDesc,string response = "Awaiting query")
		{
			DeviceParam = !string.IsNullOrWhiteSpace(deviceParam) ? deviceParam : string.Empty;
			ParamDesc = !string.IsNullOrWhiteSpace(paramDesc) ? paramDesc : string.Empty;

			Response = !string.IsNullOrWhiteSpace(response) ? response : string.Empty;
		}
	}
}

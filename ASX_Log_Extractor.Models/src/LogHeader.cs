/*
 * Process-wide contact fields for the report header; unset values appear as empty text after each
 * label.
 */
namespace ASX_Log_Extractor.Models 
{
	public static class LogHeader
	{
		public struct Company
		{
			public static string CompanyName { get; set; }
			public static string CompanyNumber { get; set; }
		}

		public struct Attention
		{
			public static string AttentionTo { get; set; }
			public static string AttentionNumer { get; set; }
		}
	}
}

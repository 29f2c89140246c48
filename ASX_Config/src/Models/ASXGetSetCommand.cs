/*
 * Describes one setting as a get/set command pair. ASX sends GetCommand with GetParameters and
 * passes the comma-split reply to GetData, or it sends SetCommand with the values SetParameters
 * builds from the same data. IgnoreError keeps a failure out of SendAll's report.
 */
using Talrenix.WPF.Framework;

namespace ASX_Config.Models
{
	public abstract class ASXGetSetCommand
	{
		public object[] GetParameters { get; }
		public bool IgnoreError { get; }
		
		public ASXGetSetCommand( object[] getParameters )
		{
			GetParameters = getParameters;
		}
		
		public ASXGetSetCommand( object[] getParameters, bool ignoreError )
		{
			GetParameters = getParameters;
			IgnoreError = ignoreError;
		}

		public abstract string Description { get; }

		public abstract string GetCommand { get; }
		public abstract string SetCommand { get; }

		public abstract void GetData(string[] values, ref ASXData data);
		public abstract object[] SetParameters(ref ASXData data);
	}
}

/*
 * Builds and interprets the four-axis absolute move command. The constructor keeps the tokens
 * after the name. SubmitForTransmission assembles the text, attaches a GETPOS follow-on and queues
 * the command. AnalyzeInstrumentResponse, on an OK reply, re-splits the sent text to update the
 * stored X, Y and Z position, and otherwise logs the failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using TALRENIX.Mirario.ASX7x00.Scaling;
using TALRENIX.Mirario.ASX7x00Common;


namespace TALRENIX.Mirario.ASX7x00CommandSet
{
	internal class ABS : InstCommand
	{
		internal const string ALIAS = "ABS";
		/// <summary>
		/// Token positions: index 0 is the command name, 1 to 4 are the axis values, and count (5)
		/// is the full expected length.
		/// </summary>
		private enum parameter
		{
			name = 0,
			x,
			y,
			z,
			w,
			count
		}

		private Talrenix.Mirario.ASX_7000	dvcSpecific;
		private string[] xyzw_Args;

		private const string TypeASX_5x0 = "ASX_5x0";


		// COUNT includes "ABS" + 4 arguments
		internal static int ParameterCount
		{
			get {	return (int)parameter.count;	}
		}



		internal ABS(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens) : base(tokens[(int)parameter.name], UI_ptr)
		{
			List<string> chars = new List<string>();

			this.dvcSpecific = UI_ptr;

			for (int arg=(int)parameter.x; arg < tokens.Length; arg++)
			{	chars.Add(tokens[arg]);
			}
			xyzw_Args = chars.ToArray();
		}


		/// <summary>
		/// Only exactly five tokens go on to the extents check; any other count returns false
		/// without it.
		/// </summary>
		internal static bool validCommandElements(string[] tokens, Talrenix.Mirario.ASX_7000 UI_ptr)
		{	bool valid = false;

			if ( tokens.Length == (int)parameter.count)
			{
				valid = UI_ptr.p7x00_DLL.Scaling.comparesFavorablyTo_ABS_Extents(tokens, UI_ptr);
			}
			return valid;
		}


		internal override void SubmitForTransmission()
		{	int axisIndx;
			InstCommand call_GETPOS;
			string[] tokensGETPOS = 
				{
					"GETPOS"
				};

			 // Compose the "ABS=" part of the command
			 // "ABS="
			 CommandAsTransmitted = CmdName + "=";

			// Joins every argument but the last with '-', leaving axisIndx on the last one; with
			// four arguments the text is ABS=a-b-c- and axisIndx is 3.
			for (axisIndx = 0; axisIndx < xyzw_Args.Count() - 1; axisIndx++)
			{	// "ASncccccc-"
				CommandAsTransmitted += xyzw_Args[axisIndx] + "-";
			}

			if (dvcSpecific.GetType().Name.Equals(TypeASX_5x0))
			{	// Replace the trailing separator with the termination
				CommandAsTransmitted = CommandAsTransmitted.Substring(0, CommandAsTransmitted.Length - 1) + "\r";
			}
			else
			{	CommandAsTransmitted += xyzw_Args[axisIndx] + "\r";
			}

			dvcSpecific.FollowOn_Procedure(this, out call_GETPOS, tokensGETPOS);
			Autosampler.p7x00_DLL.pComm.insertNewCmd(this);
		}


		protected override string AnalyzeInstrumentResponse()
		{
			if (!ASX_7x00ResponseIndicates_ERROR())
			{
				if (ResponseAsReceived.StartsWith("OK:"))
				{
					string[] abs_tokens = common.CmdToTokens.Split(CommandAsTransmitted);
					// Five or four tokens are accepted, and only X, Y and Z are read; X and Y
					// share one multiplier while Z uses another.
					if (abs_tokens.Length == (int)parameter.count || abs_tokens.Length == (int)parameter.count - 1)
					{
						Autosampler.p7x00_DLL.instSpecific.instPosition.Set_X(int.Parse(abs_tokens[(int)parameter.x]) * scaling.MUL_for_eMinus4_To_eMinus6_scalar);
						Autosampler.p7x00_DLL.instSpecific.instPosition.Set_Y(int.Parse(abs_tokens[(int)parameter.y]) * scaling.MUL_for_eMinus4_To_eMinus6_scalar);
						Autosampler.p7x00_DLL.instSpecific.instPosition.Set_Z(int.Parse(abs_tokens[(int)parameter.z]) * (scaling.MUL_for_eMinus3_To_eMinus6_scalar));
					}
				}
			}
			else
			{
				if (Autosampler.p7x00_DLL.events.logger != null)
				{
					Autosampler.p7x00_DLL.events.sequesterCallToLogger(CmdName + Talrenix.Mirario.ASX_7000.loggerMessages[(int)Talrenix.Mirario.ASX_7000.LogMsgIndx.unsuccessfulCmdExecution] + ResponseAsReceived);
				}
			}
			// Set on both paths, so a failed command still counts as analyzed.
			AnalysisCompleted = true;
			return (instanceAppropriate_SerialPortResponse());
		}

		internal static string[] axisCompliantTokensArray(string[] toBeCopied)
		{
			string[] tokensCopy = new string[toBeCopied.Length];

			for (int arg=0; arg < tokensCopy.Length; arg++)
			{	tokensCopy[arg] = string.Copy(toBeCopied[arg]);
			}
			return tokensCopy;
		}
	}
}

/*
 * Holds one sampler method's vacuum and syringe settings and fills them from one of three sources:
 * an INI method file read through the IniFile base class, a comma-separated device parameter
 * string with optional SyringeParams, or built-in defaults. Fixed tables map each loop volume, per
 * solution type, to the sample volume limits that are stored in SyringeMinSampleVol and
 * SyringeMaxSampleVol. The vacuum and syringe paths both set EnableNoMaco only after both macro
 * flags are known. DataContextForFile turns the current fields back into INI lines under the same
 * section and keys that the reader uses.
 */
using System;
using System.Collections.Generic;

namespace XpressConfig.Models
{
	/// <summary>
	/// Only the file-path constructor calls a base constructor with arguments; the other
	/// constructors rely on IniFile's parameterless constructor, so GetDouble and the other readers
	/// are used only on the file path.
	/// </summary>
	public class MethodSettingsData : IniFile
	{
		/// <summary>
		/// The section name includes its brackets and is used both as the lookup section when
		/// reading and as the first written line.
		/// </summary>
		private const string INI_SECTION = "[DSA_Method]";
		private const string KEY_INI_VERSION = "DSA_INI_Version";
		/// <summary>
		/// The version stamped into every written file; the reader refuses any file whose stored
		/// version is higher than this.
		/// </summary>
		private const int INI_VERSION = 3;
		private const string KEY_LOOP_EVACUATION_DELAY = "DSA_PurgeTime";
		private const string KEY_EXTRA_LOOP_RINSE = "DSA_PurgeMode";
		private const string KEY_RINSE_EVAC_DELAY = "DSA_Rinse_Evacuation_Time";
		private const string KEY_LOOP_LOAD = "DSA_LoadTime";
		private const string KEY_EQUALIZATION_DELAY = "DSA_Equalization_Time";
		private const string KEY_STIR_DELAY = "DSA_Stir_Delay";
		private const string KEY_TIME_TO_EVAC_PROBE = "DSA_Evacuation_Time";
		private const string KEY_PROBE_RINSE = "DSA_WashTime";
		private const string KEY_RINSE_STATION_FILL = "DSA_RinseFillTime";
		private const string KEY_ENABLE_PUMP_TIMEOUT = "DSA_Diaphragm_Pump_Timeout";
		private const string KEY_RINSE_STATION_REFILL = "DSA_Rinse_Station_Refill";
		private const string KEY_ENABLED = "DSA_Enabled";
		private const string KEY_STIR_PROTO_ENABLED = "DSA_StirProtoEnabled";
		private const string KEY_RETURN_TO_SAMPLE = "DSA_ReturnToSample";
		private const string KEY_NEB_FLUSH_ENABLED = "DSA_NebFlushEnabled";
		private const string KEY_NEB_FLUSH_DURATION = "DSA_Nebulizer_Flush_Duration";
		private const string KEY_SYRINGE_SPEED = "DSA_SyringeSpeed";
		private const string KEY_RINSE_VOLUME = "DSA_RinseVolume";
		private const string KEY_SOLUTION_IS_OILS = "DSA_SolutionIsOils";
		private const string KEY_TOTAL_PULL_VOLUME = "DSA_TotalSamplePullVolume";
		private const string KEY_ACTIVE_LOOP = "DSA_ActiveLoop";

		/// <summary>
		/// The DEF, MIN and MAX bounds below are internal and are not applied by any reader in this
		/// class, so values from a file or device string are stored unclamped.
		/// </summary>
		internal const bool DEF_ENABLE_MACROS = true;
		internal const bool DEF_EXTRA_LOOP_RINSE = false;
		internal const bool DEF_ENABLE_VACASX_PMP_TIMEOUT = false;
		internal const bool DEF_RETURN_PROBE_TO_PREVIOUS_SAMPLE = false;

		internal const int DEF_PUMP_TIMEOUT_VAL = 60;
		internal const int MAX_PUMP_TIMEOUT_VAL = 1800;
		internal const int MIN_PUMP_TIMEOUT_VAL = 60;

		internal const int DEF_RINSE_STATION_REFILL_VAL = 0;
		internal const int MAX_RINSE_STATION_REFILL_VAL = 100;
		internal const int MIN_RINSE_STATION_REFILL_VAL = 0;

		/// <summary>
		/// A step size kept with the syringe constants; nothing in this class reads it.
		/// </summary>
		internal const int SYRINGE_INC_VAL = 10;

		internal static readonly decimal DEF_LOOP_EVAC_DELAY = 1.0M;
		internal static readonly decimal MAX_LOOP_EVAC_DELAY = 20.0M;
		internal static readonly decimal MIN_LOOP_EVAC_DELAY = 0.0M;

		internal static readonly decimal DEF_RINSE_EVAC_DELAY = 1.0M;
		internal static readonly decimal MAX_RINSE_EVAC_DELAY = 20.0M;
		internal static readonly decimal MIN_RINSE_EVAC_DELAY = 0.0M;

		internal static readonly decimal DEF_LOOP_LOAD_VAL = 1.0M;
		internal static readonly decimal MAX_LOOP_LOAD_VAL = 60.0M;
		internal static readonly decimal MIN_LOOP_LOAD_VAL = 0.5M;

		internal static readonly decimal DEF_EQUALIZATION_DELAY_VAL = 1.0M;
		internal static readonly decimal MAX_EQUALIZATION_DELAY_VAL = 20.0M;
		internal static readonly decimal MIN_EQUALIZATION_DELAY_VAL = 0.5M;

		internal static readonly decimal DEF_STIR_DELAY_VAL = 0M;
		internal static readonly decimal MAX_STIR_DELAY_VAL = 30.0M;
		internal static readonly decimal MIN_STIR_DELAY_VAL = 0M;

		internal static readonly decimal DEF_TIME_TO_EVAC_PROBE_VAL = 1.0M;
		internal static readonly decimal MAX_TIME_TO_EVAC_PROBE_VAL = 20.0M;
		internal static readonly decimal MIN_TIME_TO_EVAC_PROBE_VAL = 0.5M;

		internal static readonly decimal DEF_PROBE_RINSE_VAL = 1.0M;
		internal static readonly decimal MAX_PROBE_RINSE_VAL = 60M;
		internal static readonly decimal MIN_PROBE_RINSE_VAL = 0.5M;

		internal static readonly decimal DEF_RINSE_STATION_FILL_VAL = 1.0M;
		internal static readonly decimal MAX_RINSE_STATION_FILL_VAL = 100.0M;
		internal static readonly decimal MIN_RINSE_STATION_FILL_VAL = 0.5M;

		internal static readonly decimal MAX_SYRINGE_RINSE_VOL_VAL = 10.0M;
		internal static readonly decimal MIN_SYRINGE_RINSE_VOL_VAL = 3.6M;

		/// <summary>
		/// Loop sizes offered for oil solutions; they are also the keys of every oil lookup table
		/// below.
		/// </summary>
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_091 = 0.91M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_102 = 1.02M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_114 = 1.14M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_125 = 1.25M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_136 = 1.36M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_148 = 1.48M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_2 = 2M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_25 = 2.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_OIL_3 = 3M;

		/// <summary>
		/// Loop sizes offered for aqueous solutions, keys of the aqueous tables; 1.25, 2, 2.5 and 3
		/// also appear among the oil sizes.
		/// </summary>
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_07 = 0.7M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_1 = 1M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_125 = 1.25M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_15 = 1.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_2 = 2M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_25 = 2.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_3 = 3M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_35 = 3.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_4 = 4M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_45 = 4.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_5 = 5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_525 = 5.25M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_6 = 6M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_65 = 6.5M;
		internal static readonly decimal SYRINGE_LOOP_VOL_AQU_8 = 8M;

		internal static readonly decimal DEF_TOTALSAMPLE_VOL = 3.4M;
		internal static readonly decimal DEF_SYRINGE_RINSE_VOL = 4.0M;
		internal static readonly decimal DEF_SYRINGE_SPEED = 20M;
		internal static readonly decimal MIN_SYRINGE_SPEED = 10M;
		internal static readonly decimal MAX_SYRINGE_SPEED = 30M;
		internal static readonly decimal MIN_TOTALSAMPLE_VOL = 0M;
		/// <summary>
		/// Evaluates to 1.36, which equals SYRINGE_LOOP_VOL_OIL_136 and is therefore a valid key
		/// for the oil tables that the parameterless constructor selects.
		/// </summary>
		public static readonly decimal DEF_ACTIVE_LOOP = 136.0M / 100.0M;

		// 0 = No MACRO. 1 = Vacuum macro. 5 = Syringe Operations.
		public readonly string PARTICLE_SIZE_OPS_ENABLED = "5";

		/// <summary>
		/// SyringeSolutionIsAqueous is set only by the file reader, as the inverse of
		/// SyringeSolutionIsOils; the other paths leave it at its previous or default value.
		/// </summary>
		public bool SyringeSolutionIsOils;
		public bool SyringeSolutionIsAqueous;

		/// <summary>
		/// Element order matters: the file reader uses index 2 of each list (1.14 for oils, 1.25
		/// for aqueous) as the fallback active loop.
		/// </summary>
		public List<decimal> SyringeLoopVolumes_Oils = new List<decimal> { SYRINGE_LOOP_VOL_OIL_091, SYRINGE_LOOP_VOL_OIL_102, SYRINGE_LOOP_VOL_OIL_114, SYRINGE_LOOP_VOL_OIL_125, SYRINGE_LOOP_VOL_OIL_136, SYRINGE_LOOP_VOL_OIL_148, SYRINGE_LOOP_VOL_OIL_2, SYRINGE_LOOP_VOL_OIL_25, SYRINGE_LOOP_VOL_OIL_3 };
		public List<decimal> SyringeLoopVolumes_Aqueous = new List<decimal> { SYRINGE_LOOP_VOL_AQU_07, SYRINGE_LOOP_VOL_AQU_1, SYRINGE_LOOP_VOL_AQU_125, SYRINGE_LOOP_VOL_AQU_15, SYRINGE_LOOP_VOL_AQU_2, SYRINGE_LOOP_VOL_AQU_25, SYRINGE_LOOP_VOL_AQU_3, SYRINGE_LOOP_VOL_AQU_35, SYRINGE_LOOP_VOL_AQU_4, SYRINGE_LOOP_VOL_AQU_45, SYRINGE_LOOP_VOL_AQU_5, SYRINGE_LOOP_VOL_AQU_525, SYRINGE_LOOP_VOL_AQU_6, SYRINGE_LOOP_VOL_AQU_65, SYRINGE_LOOP_VOL_AQU_8 };

		// Each loop has a minimum sample volume to follow.
		public Dictionary<decimal, decimal> SyringeMinSampleVolAsPerLoopSize_Oils = new Dictionary<decimal, decimal> { { SYRINGE_LOOP_VOL_OIL_091, 2.4M }, { SYRINGE_LOOP_VOL_OIL_102, 2.51M }, { SYRINGE_LOOP_VOL_OIL_114, 2.63M }, { SYRINGE_LOOP_VOL_OIL_125, 2.74M }, { SYRINGE_LOOP_VOL_OIL_136, 2.85M }, { SYRINGE_LOOP_VOL_OIL_148, 2.97M }, { SYRINGE_LOOP_VOL_OIL_2, 3.49M }, { SYRINGE_LOOP_VOL_OIL_25, 3.99M }, { SYRINGE_LOOP_VOL_OIL_3, 4.49M } };
		/// <summary>
		/// Each oil maximum is the matching minimum plus 1.5, and each oil minimum is the loop size
		/// plus 1.49, for example loop 1.36 gives 2.85 to 4.35.
		/// </summary>
		public Dictionary<decimal, decimal> SyringeMaxSampleVolAsPerLoopSize_Oils = new Dictionary<decimal, decimal> { { SYRINGE_LOOP_VOL_OIL_091, 3.9M }, { SYRINGE_LOOP_VOL_OIL_102, 4.01M }, { SYRINGE_LOOP_VOL_OIL_114, 4.13M }, { SYRINGE_LOOP_VOL_OIL_125, 4.24M }, { SYRINGE_LOOP_VOL_OIL_136, 4.35M }, { SYRINGE_LOOP_VOL_OIL_148, 4.47M }, { SYRINGE_LOOP_VOL_OIL_2, 4.99M }, { SYRINGE_LOOP_VOL_OIL_25, 5.49M }, { SYRINGE_LOOP_VOL_OIL_3, 5.99M } };

		/// <summary>
		/// Aqueous minimums are the loop size plus 1.54 and maximums add another 1.5, for example
		/// loop 8 gives 9.54 to 11.04.
		/// </summary>
		public Dictionary<decimal, decimal> SyringeMinSampleVolAsPerLoopSize_Aqueous = new Dictionary<decimal, decimal> { { SYRINGE_LOOP_VOL_AQU_07, 2.24M }, { SYRINGE_LOOP_VOL_AQU_1, 2.54M }, { SYRINGE_LOOP_VOL_AQU_125, 2.79M }, { SYRINGE_LOOP_VOL_AQU_15, 3.04M }, { SYRINGE_LOOP_VOL_AQU_2, 3.54M }, { SYRINGE_LOOP_VOL_AQU_25, 4.04M }, { SYRINGE_LOOP_VOL_AQU_3, 4.54M }, { SYRINGE_LOOP_VOL_AQU_35, 5.04M }, { SYRINGE_LOOP_VOL_AQU_4, 5.54M }, { SYRINGE_LOOP_VOL_AQU_45, 6.04M }, { SYRINGE_LOOP_VOL_AQU_5, 6.54M }, { SYRINGE_LOOP_VOL_AQU_525, 6.79M }, { SYRINGE_LOOP_VOL_AQU_6, 7.54M }, { SYRINGE_LOOP_VOL_AQU_65, 8.04M }, { SYRINGE_LOOP_VOL_AQU_8, 9.54M } };
		public Dictionary<decimal, decimal> SyringeMaxSampleVolAsPerLoopSize_Aqueous = new Dictionary<decimal, decimal> { { SYRINGE_LOOP_VOL_AQU_07, 3.74M }, { SYRINGE_LOOP_VOL_AQU_1, 4.04M }, { SYRINGE_LOOP_VOL_AQU_125, 4.29M }, { SYRINGE_LOOP_VOL_AQU_15, 4.54M }, { SYRINGE_LOOP_VOL_AQU_2, 5.04M }, { SYRINGE_LOOP_VOL_AQU_25, 5.54M }, { SYRINGE_LOOP_VOL_AQU_3, 6.04M }, { SYRINGE_LOOP_VOL_AQU_35, 6.54M }, { SYRINGE_LOOP_VOL_AQU_4, 7.04M }, { SYRINGE_LOOP_VOL_AQU_45, 7.54M }, { SYRINGE_LOOP_VOL_AQU_5, 8.04M }, { SYRINGE_LOOP_VOL_AQU_525, 8.29M }, { SYRINGE_LOOP_VOL_AQU_6, 9.04M }, { SYRINGE_LOOP_VOL_AQU_65, 9.54M }, { SYRINGE_LOOP_VOL_AQU_8, 11.04M } };

		public Dictionary<decimal, decimal> SyringeMinSampleVolAsPerSpeed_Global = new Dictionary<decimal, decimal> { { 10, 3.3M }, { 20, 3.4M }, { 30, 4.3M }, { 40, 4.8M }, { 50, 5.3M }, { 60, 5.8M } };

		/// <summary>
		/// Keyed only by oil loop sizes, rising from 4.1 at loop 0.91 to 6.1 at loop 3.
		/// </summary>
		internal Dictionary<decimal, decimal> SyringeMinRinseVolumes = new Dictionary<decimal, decimal> { { SYRINGE_LOOP_VOL_OIL_091, 4.1M }, { SYRINGE_LOOP_VOL_OIL_102, 4.2M }, { SYRINGE_LOOP_VOL_OIL_114, 4.3M }, { SYRINGE_LOOP_VOL_OIL_125, 4.4M }, { SYRINGE_LOOP_VOL_OIL_136, 4.5M }, { SYRINGE_LOOP_VOL_OIL_148, 4.6M }, { SYRINGE_LOOP_VOL_OIL_2, 5.1M }, { SYRINGE_LOOP_VOL_OIL_25, 5.6M }, { SYRINGE_LOOP_VOL_OIL_3, 6.1M } };

		/// <summary>
		/// True after a successful file load or when the caller passes update as true; it is set
		/// back to false when a file's version is too new.
		/// </summary>
		public bool ContextSet { get; private set; }

		/// <summary>
		/// Only ReadMethodSettingsDataFile sets this, so it stays false for objects created by the
		/// other constructors.
		/// </summary>
		public bool ValidFileVersion { get; private set; }

		// BEGIN NEW METHOD FORM FIELDS
		public bool EnableVacuumMacro;

		public bool EnableSyringeMacro;

		// Syringe: Syringe speed.
		public decimal SyringeSpeed;

		// Syringe: Rinse volume.
		public decimal SyringeRinseVolume;

		// Syringe: Loop volume.
		public List<decimal> SolutionActiveLoopVolumes;

		// Syringe: Total Pull Volume.
		public decimal SyringeTotalSamplePullVolume;

		// Syringe: Sample Volume.
		public decimal SyringeMinSampleVol;

		public decimal SyringeMaxSampleVol;

		public decimal ActiveLoop;

		// Pump is no-macro.
		public bool EnableNoMaco;

		// Flush extra loop-fill (instead of just 1x).
		public bool ExtraLoopRinse;

		// Loop evacuation delay.
		public decimal LoopEvacuationDelayValue;

		// Rinse evacuation delay.
		public decimal RinseEvacuationDelayValue;

		// Loop load time.
		public decimal LoopLoadValue;

		// Sample equalization delay.
		public decimal EqualizationDelayValue;

		// Stir delay.
		public decimal StirDelayValue;

		// Time to evac probe.
		public decimal TimeToEvacProbeValue;

		// Probe rinse.
		public decimal ProbeRinseValue;

		// Rinse station fill.
		public decimal RinseStationFillValue;

		// Pump timeout checkbox.
		public bool EnableVacASXPumpTimeout;

		// Pump Timeout to pump.
		public int PumpTimeoutValue;

		// Rinse station refill rate %
		public int RinseStationReFillValue;

		// End new method form fields.
		public bool ReturnProbeToPreviousSample;

		/// <summary>
		/// Reads every field from the method file as soon as the base class has opened it; the
		/// stored version decides whether the remaining fields are read.
		/// </summary>
		public MethodSettingsData(string methodFpath) : base(methodFpath, ";")
		{
			ContextSet = true;
			ReadMethodSettingsDataFile();
		}

		/// <summary>
		/// Parses the device string first and then copies the syringe values; a loop volume missing
		/// from the selected solution's table throws KeyNotFoundException.
		/// </summary>
		public MethodSettingsData(string deviceParams, SyringeParams syringeParams, bool update)
		{
			ContextSet = update;
			UpdateVacuumPropertiesByDeviceParams(deviceParams);
			UpdateSyringePropertiesBySettingsData(syringeParams);
		}

		/// <summary>
		/// Fills only the vacuum fields, so the syringe fields keep their type defaults: zero
		/// values, false flags and a null SolutionActiveLoopVolumes.
		/// </summary>
		public MethodSettingsData(string deviceParams, bool update)
		{
			ContextSet = update;
			UpdateVacuumPropertiesByDeviceParams(deviceParams);
		}

		public MethodSettingsData()
		{
			ContextSet = false;
			SyringeSpeed = DEF_SYRINGE_SPEED;
			SyringeSolutionIsOils = true;
			SyringeTotalSamplePullVolume = DEF_TOTALSAMPLE_VOL;
			SyringeRinseVolume = DEF_SYRINGE_RINSE_VOL;
			// Assigns the same list instance, not a copy, so changes through either field show up
			// in the other.
			SolutionActiveLoopVolumes = SyringeLoopVolumes_Oils;
			ActiveLoop = DEF_ACTIVE_LOOP;
			EnableVacuumMacro = true;
			ExtraLoopRinse = false;
			LoopEvacuationDelayValue = DEF_LOOP_EVAC_DELAY;
			RinseEvacuationDelayValue = DEF_RINSE_EVAC_DELAY;
			LoopLoadValue = DEF_LOOP_LOAD_VAL;
			EqualizationDelayValue = DEF_EQUALIZATION_DELAY_VAL;
			StirDelayValue = DEF_STIR_DELAY_VAL;
			TimeToEvacProbeValue = DEF_TIME_TO_EVAC_PROBE_VAL;
			ProbeRinseValue = DEF_PROBE_RINSE_VAL;
			RinseStationFillValue = DEF_RINSE_STATION_FILL_VAL;
			EnableVacASXPumpTimeout = false;
			// Zero matches EnableVacASXPumpTimeout being false, because the other paths treat only
			// positive values as an enabled timeout.
			PumpTimeoutValue = 0;
			RinseStationReFillValue = DEF_RINSE_STATION_REFILL_VAL;
			ReturnProbeToPreviousSample = false;
		}

		private void UpdateVacuumPropertiesByDeviceParams(string deviceParams)
		{

			// Expects at least twelve comma-separated fields; fewer throw
			// IndexOutOfRangeException, and a non-numeric timing field makes Convert.ToDecimal
			// throw FormatException.
			string[] parameters = deviceParams.Trim().Split(new char[] { ',' });

			// Timing fields arrive in thousandths and are scaled down, so a field of 1500 becomes
			// 1.5.
			LoopLoadValue = Convert.ToDecimal(parameters[0]) / 1000.0M;
			ProbeRinseValue = Convert.ToDecimal(parameters[1]) / 1000.0M;
			LoopEvacuationDelayValue = Convert.ToDecimal(parameters[2]) / 1000.0M;
			EnableVacuumMacro = parameters[3] == "1";
			ExtraLoopRinse = parameters[4] == "1";
			RinseStationFillValue = Convert.ToDecimal(parameters[5]) / 1000.0M;
			ReturnProbeToPreviousSample = parameters[6] == "1";
			// This field must equal "5" exactly to enable the syringe macro; any other value,
			// including "1", leaves it off.
			EnableSyringeMacro = parameters[7] == PARTICLE_SIZE_OPS_ENABLED;
			StirDelayValue = Convert.ToDecimal(parameters[8]) / 1000.0M;
			EqualizationDelayValue = Convert.ToDecimal(parameters[9]) / 1000.0M;
			TimeToEvacProbeValue = Convert.ToDecimal(parameters[10]) / 1000.0M;
			RinseEvacuationDelayValue = Convert.ToDecimal(parameters[11]) / 1000.0M;
			// The refill rate and pump timeout come from CommandLibrary.GET_DPTO rather than from
			// the parameter string.
			RinseStationReFillValue = CommandLibrary.GET_DPTO.RinseStationRefill;
			PumpTimeoutValue = CommandLibrary.GET_DPTO.PumpTimeOut;
			EnableVacASXPumpTimeout = (PumpTimeoutValue > 0);

			// No-macro mode is on only when neither the vacuum macro nor the syringe macro is
			// enabled.
			EnableNoMaco = (EnableSyringeMacro || EnableVacuumMacro) ? false : true;
		}

		private void UpdateSyringePropertiesBySettingsData(SyringeParams sParams)
		{

			SyringeSpeed = sParams.SyringeSpeed;
			SyringeRinseVolume = sParams.RinseVolume;
			// The comparison is exact and case-sensitive, so any value other than "Oils" selects
			// the aqueous tables.
			SyringeSolutionIsOils = (sParams.Solution.Equals("Oils")) ? true : false;
			SyringeTotalSamplePullVolume = sParams.TotalPullVolume;
			SolutionActiveLoopVolumes = (SyringeSolutionIsOils ? SyringeLoopVolumes_Oils : SyringeLoopVolumes_Aqueous);
			ActiveLoop = sParams.LoopVolume;
			if (SyringeSolutionIsOils)
			{
				// The loop volume must be a key of the chosen table; for example 0.7 with oils
				// throws KeyNotFoundException.
				SyringeMinSampleVol = SyringeMinSampleVolAsPerLoopSize_Oils[ActiveLoop];
				SyringeMaxSampleVol = SyringeMaxSampleVolAsPerLoopSize_Oils[ActiveLoop];
			}
			else
			{
				SyringeMinSampleVol = SyringeMinSampleVolAsPerLoopSize_Aqueous[ActiveLoop];
				SyringeMaxSampleVol = SyringeMaxSampleVolAsPerLoopSize_Aqueous[ActiveLoop];
			}
		}

		private void ReadMethodSettingsDataFile()
		{

			// Starts true so that it stays true unless the version check below rejects the file.
			ValidFileVersion = true;

			// A missing version key falls back to 0 and passes; a stored version of 4 or higher
			// skips every field read below.
			if (GetInteger(INI_SECTION, KEY_INI_VERSION, 0, int.MinValue, int.MaxValue) > INI_VERSION)
			{
				// This reader needs updating, flag it and skip the rest of the read.
				ContextSet = false;
				// Drops the base class's loaded file content after the version check fails.
				TheFile = null;
				ValidFileVersion = false;
				return;
			}

			EnableVacuumMacro = GetBoolean(INI_SECTION, KEY_ENABLED, false);
			// The stir flag goes through a dedicated reader because the file stores "5" for
			// syringe mode, not a plain boolean.
			EnableSyringeMacro = GetStirEnabled(INI_SECTION, KEY_STIR_PROTO_ENABLED, false);
			EnableNoMaco = (EnableSyringeMacro || EnableVacuumMacro) ? false : true;
			ExtraLoopRinse = GetBoolean(INI_SECTION, KEY_EXTRA_LOOP_RINSE, false);
			// Passing -1.0 as the default means a missing timing key comes back as -1, below every
			// MIN bound, which marks the value as absent.
			LoopEvacuationDelayValue = (decimal)GetDouble(INI_SECTION, KEY_LOOP_EVACUATION_DELAY, -1.0, double.MinValue, double.MaxValue);
			RinseEvacuationDelayValue = (decimal)GetDouble(INI_SECTION, KEY_RINSE_EVAC_DELAY, -1.0, double.MinValue, double.MaxValue);
			LoopLoadValue = (decimal)GetDouble(INI_SECTION, KEY_LOOP_LOAD, -1.0, double.MinValue, double.MaxValue);
			EqualizationDelayValue = (decimal)GetDouble(INI_SECTION, KEY_EQUALIZATION_DELAY, -1.0, double.MinValue, double.MaxValue);
			StirDelayValue = (decimal)GetDouble(INI_SECTION, KEY_STIR_DELAY, -1.0, double.MinValue, double.MaxValue);
			TimeToEvacProbeValue = (decimal)GetDouble(INI_SECTION, KEY_TIME_TO_EVAC_PROBE, -1.0, double.MinValue, double.MaxValue);
			ProbeRinseValue = (decimal)GetDouble(INI_SECTION, KEY_PROBE_RINSE, -1.0, double.MinValue, double.MaxValue);
			RinseStationFillValue = (decimal)GetDouble(INI_SECTION, KEY_RINSE_STATION_FILL, -1.0, double.MinValue, double.MaxValue);
			// The pump timeout key holds the timeout itself, and a positive value also turns the
			// timeout checkbox on.
			PumpTimeoutValue = GetInteger(INI_SECTION, KEY_ENABLE_PUMP_TIMEOUT, -1, int.MinValue, int.MaxValue);
			EnableVacASXPumpTimeout = (PumpTimeoutValue > 0);
			RinseStationReFillValue = GetInteger(INI_SECTION, KEY_RINSE_STATION_REFILL, -1, int.MinValue, int.MaxValue);
			ReturnProbeToPreviousSample = GetBoolean(INI_SECTION, KEY_RETURN_TO_SAMPLE, false);

			SyringeSpeed = (decimal)GetDouble(INI_SECTION, KEY_SYRINGE_SPEED, 20.0, double.MinValue, double.MaxValue);
			SyringeRinseVolume = (decimal)GetDouble(INI_SECTION, KEY_RINSE_VOLUME, 3.6, double.MinValue, double.MaxValue);
			// A missing key reads as false, so the solution defaults to aqueous and the aqueous
			// loop list and tables are used.
			SyringeSolutionIsOils = GetBoolean(INI_SECTION, KEY_SOLUTION_IS_OILS, false);
			SyringeSolutionIsAqueous = !SyringeSolutionIsOils;
			SyringeTotalSamplePullVolume = (decimal)GetDouble(INI_SECTION, KEY_TOTAL_PULL_VOLUME, 3.8, double.MinValue, double.MaxValue);
			SolutionActiveLoopVolumes = (SyringeSolutionIsOils ? SyringeLoopVolumes_Oils : SyringeLoopVolumes_Aqueous);
			// The fallback loop is index 2 of the solution's list; a stored loop that is not a key
			// of the matching table makes the lookups below throw KeyNotFoundException.
			ActiveLoop = (decimal)GetDouble(INI_SECTION, KEY_ACTIVE_LOOP, SyringeSolutionIsOils ? (double)SyringeLoopVolumes_Oils[2] : (double)SyringeLoopVolumes_Aqueous[2], double.MinValue, double.MaxValue);

			if (SyringeSolutionIsOils)
			{
				SyringeMinSampleVol = SyringeMinSampleVolAsPerLoopSize_Oils[ActiveLoop];
				SyringeMaxSampleVol = SyringeMaxSampleVolAsPerLoopSize_Oils[ActiveLoop];
			}
			else
			{
				SyringeMinSampleVol = SyringeMinSampleVolAsPerLoopSize_Aqueous[ActiveLoop];
				SyringeMaxSampleVol = SyringeMaxSampleVolAsPerLoopSize_Aqueous[ActiveLoop];
			}
		}

		// Method file data to write.
		public string[] DataContextForFile()
		{

			// The section header comes first and the version line second, in the same key=value
			// form the reader expects. DSA_Enabled is written as 1 whenever either macro is on, so
			// a syringe-only method reads back with its vacuum flag taken from that shared value.
			// The stir key is written as "5" or "1" to match what GetStirEnabled interprets.
			return new string[]
				{
					INI_SECTION,
					KEY_INI_VERSION + "=" + INI_VERSION,
					KEY_LOOP_EVACUATION_DELAY + "=" + LoopEvacuationDelayValue.ToString(),
					KEY_EXTRA_LOOP_RINSE + "=" + (ExtraLoopRinse ? "1" : "0"),
					KEY_RINSE_EVAC_DELAY + "=" + RinseEvacuationDelayValue.ToString(),
					KEY_LOOP_LOAD + "=" + LoopLoadValue.ToString(),
					KEY_EQUALIZATION_DELAY + "=" + EqualizationDelayValue.ToString(),
					KEY_STIR_DELAY + "=" + StirDelayValue.ToString(),
					KEY_TIME_TO_EVAC_PROBE + "=" + TimeToEvacProbeValue.ToString(),
					KEY_PROBE_RINSE + "=" + ProbeRinseValue.ToString(),
					KEY_RINSE_STATION_FILL + "=" + RinseStationFillValue.ToString(),
					KEY_ENABLE_PUMP_TIMEOUT + "=" + PumpTimeoutValue.ToString(),
					KEY_RINSE_STATION_REFILL + "=" + RinseStationReFillValue.ToString(),
					KEY_ENABLED + "=" + ((EnableVacuumMacro || EnableSyringeMacro) ? "1" : "0"),
					KEY_RETURN_TO_SAMPLE + "=" + (ReturnProbeToPreviousSample ? "1" : "0"),
					KEY_STIR_PROTO_ENABLED + "=" + (EnableSyringeMacro ? PARTICLE_SIZE_OPS_ENABLED : "1"),
					KEY_SYRINGE_SPEED + "=" + SyringeSpeed.ToString(),
					KEY_RINSE_VOLUME + "=" + SyringeRinseVolume.ToString(),
					KEY_SOLUTION_IS_OILS + "=" + (SyringeSolutionIsOils ? "1" : "0"),
					KEY_TOTAL_PULL_VOLUME + "=" + SyringeTotalSamplePullVolume.ToString(),
					KEY_ACTIVE_LOOP + "=" + ActiveLoop.ToString()
				};
		}
	}
}

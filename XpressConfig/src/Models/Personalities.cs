/*
 * Holds three sets of autosampler personality names: the short names the device reports, the
 * longer descriptions shown to the user, and integer indexes for those descriptions. A device
 * reply is turned into its user description with GetUIDescFromHWDesc. That description maps to an
 * index with GetPersonalityKey, and IsOilsPersonality tests it for oils. All members are static,
 * so every caller shares the same tables and the same CurrentPersonality value.
 */
using System.Collections.Generic;
using System.Linq;

namespace XpressConfig.Models
{
    public class Personalities
    {
        /// <summary>
        /// These short names are the keys of HwResponse_UIpresent_PersonalityDict and must match
        /// the device's reply character for character.
        /// </summary>
        private static readonly string TALRENIX_5x0_Std = "TALRENIX 5x0 Std";
        private static readonly string TALRENIX_1400_Middle_Rinse = "TALRENIX 1400 Middle Rinse";
        private static readonly string TALRENIX_1400_Left_Rinse = "TALRENIX 1400 Left Rinse";
        private static readonly string PE_ASX_5x0 = "PE ASX-5x0";
        private static readonly string PE_ASX_1400 = "PE ASX-1400";
        private static readonly string Thermo_ASX_1400 = "Thermo ASX-1400";
        private static readonly string Agilent_SPS_3 = "Agilent SPS 3";
        private static readonly string Spectro_ASX_520 = "Spectro ASX-520";
        private static readonly string Spectro_ASX_1400 = "Spectro ASX-1400";
        private static readonly string PE_ASX_1600 = "PE ASX-1600";
        private static readonly string PE_S10 = "PE S10";
        private static readonly string PE_AS_93plus = "PE AS 93plus";
        private static readonly string TALRENIX_1600_Themo_iTEVA = "TALRENIX 1600 Themo iTEVA";
        private static readonly string PE_ASX_1400_MAX_Rack = "PE ASX-1400, MAX Rack";
        private static readonly string PE_ASX_1600_5xRowan_Rack = "PE ASX-1600, 5xRowan Rack";
        private static readonly string TALRENIX_1400_MR_Ext_Travel = "TALRENIX 1400, MR, Ext Travel";
        private static readonly string Spectro_1400_MR_Ext_Travel = "Spectro 1400, MR, Ext Travel";
        private static readonly string PE_ASX_7400 = "PE ASX-7400";
        private static readonly string PE_ASX_7600 = "PE ASX-7600";
        private static readonly string Standard_ASX_7400 = "Standard ASX-7400";
        private static readonly string Standard_ASX_7600 = "Standard ASX-7600";
        private static readonly string Spectro_ASX_7400 = "Spectro ASX-7400";
        private static readonly string Spectro_ASX_7600 = "Spectro ASX-7600";
        private static readonly string PE_S20 = "PE S20";

        /// <summary>
        /// Shared by every caller. The shown members never read or set it.
        /// </summary>
        public static string CurrentPersonality { get; set; }

        /// <summary>
        /// These user-facing descriptions are the values of both dictionaries. Each appears once,
        /// so each maps back to a single key.
        /// </summary>
        private static readonly string Talrenix_ASX_500_Series_Autosampler = "TALRENIX ASX-500 Series Autosampler";
        private static readonly string TALRENIX_ASX_1400_with_Middle_Rinse = "TALRENIX ASX-1400 with Middle Rinse";
        private static readonly string TALRENIX_ASX_1400_with_Left_Rinse = "TALRENIX ASX-1400 with Left Rinse";
        private static readonly string TALRENIX_ASX_5x0_Perkin_Elmer_Compatible = "TALRENIX ASX-5x0, Perkin-Elmer Compatible";
        private static readonly string TALRENIX_ASX_1400_Perkin_Elmer_Compatible = "TALRENIX ASX-1400, Perkin-Elmer Compatible";
        private static readonly string TALRENIX_ASX_1400_Thermo_iTeva_Compatible = "TALRENIX ASX-1400, Thermo iTeva Compatible";
        private static readonly string Agilent_SPS_3_Autosampler_ICP_Expert_II_Compatible = "Agilent SPS 3 Autosampler (ICP Expert II Compatible)";
        private static readonly string TALRENIX_ASX_520_Spectro_Compatible = "TALRENIX ASX-520, Spectro Compatible";
        private static readonly string TALRENIX_ASX_1400_Spectro_Compatible = "TALRENIX ASX-1400, Spectro Compatible";
        private static readonly string TALRENIX_ASX_1600_Perkin_Elmer_Compatible = "TALRENIX ASX-1600, Perkin-Elmer Compatible";
        private static readonly string Perkin_Elmer_S10 = "Perkin-Elmer S10";
        private static readonly string Perkin_Elmer_AS93plus = "Perkin-Elmer AS93 Plus";
        private static readonly string TALRENIX_ASX_1600_Thermo_iTeva_Compatible = "TALRENIX ASX-1600, Thermo iTeva Compatible";
        private static readonly string TALRENIX_ASX_1400_PE_Extended_X_Travel_JANUS = "TALRENIX ASX-1400, PE Extended X-Travel (JANUS)";
        private static readonly string TALRENIX_ASX_1600_PE_Extended_X_Travel = "TALRENIX ASX-1600, PE Extended X-Travel";
        private static readonly string TALRENIX_ASX_1400_Std_Extended_X_Travel = "TALRENIX ASX-1400, Std Extended X Travel";
        private static readonly string TALRENIX_ASX_1400_Ext_X_Travel_Spectro_compatible = "TALRENIX ASX-1400, Ext X Travel Spectro compatible";
        private static readonly string TALRENIX_ASX_7400_Perkin_Elmer_Compatible = "TALRENIX ASX-7400, Perkin-Elmer Compatible";
        private static readonly string TALRENIX_ASX_7600_Perkin_Elmer_Compatible = "TALRENIX ASX-7600, Perkin-Elmer Compatible";
        private static readonly string TALRENIX_ASX_7400_Standard = "TALRENIX ASX-7400, Standard";
        private static readonly string TALRENIX_ASX_7600_Standard = "TALRENIX ASX-7600, Standard";
        private static readonly string TALRENIX_ASX_7400_Spectro_Compatible = "TALRENIX ASX-7400, Spectro Compatible";
        private static readonly string TALRENIX_ASX_7600_Spectro_Compatible = "TALRENIX ASX-7600, Spectro Compatible";
        private static readonly string Perkin_Elmer_S20 = "Perkin-Elmer S20";

        // Personality Descriptions returned by ASX:
        private static readonly Dictionary<string, string> HwResponse_UIpresent_PersonalityDict = new Dictionary<string, string>()
        {
            {TALRENIX_5x0_Std, Talrenix_ASX_500_Series_Autosampler },
            {TALRENIX_1400_Middle_Rinse, TALRENIX_ASX_1400_with_Middle_Rinse},
            {TALRENIX_1400_Left_Rinse, TALRENIX_ASX_1400_with_Left_Rinse},
            {PE_ASX_5x0, TALRENIX_ASX_5x0_Perkin_Elmer_Compatible},
            {PE_ASX_1400, TALRENIX_ASX_1400_Perkin_Elmer_Compatible },
            {Thermo_ASX_1400, TALRENIX_ASX_1400_Thermo_iTeva_Compatible},
            {Agilent_SPS_3, Agilent_SPS_3_Autosampler_ICP_Expert_II_Compatible},
            {Spectro_ASX_520, TALRENIX_ASX_520_Spectro_Compatible},
            {Spectro_ASX_1400, TALRENIX_ASX_1400_Spectro_Compatible},
            {PE_ASX_1600, TALRENIX_ASX_1600_Perkin_Elmer_Compatible},
            {PE_S10, Perkin_Elmer_S10 },
            {PE_AS_93plus, Perkin_Elmer_AS93plus},
            {TALRENIX_1600_Themo_iTEVA, TALRENIX_ASX_1600_Thermo_iTeva_Compatible },
            {PE_ASX_1400_MAX_Rack, TALRENIX_ASX_1400_PE_Extended_X_Travel_JANUS},
            {PE_ASX_1600_5xRowan_Rack, TALRENIX_ASX_1600_PE_Extended_X_Travel},
            {TALRENIX_1400_MR_Ext_Travel, TALRENIX_ASX_1400_Std_Extended_X_Travel},
            {Spectro_1400_MR_Ext_Travel, TALRENIX_ASX_1400_Ext_X_Travel_Spectro_compatible},
            {PE_ASX_7400, TALRENIX_ASX_7400_Perkin_Elmer_Compatible},
            {PE_ASX_7600, TALRENIX_ASX_7600_Perkin_Elmer_Compatible},
            {Standard_ASX_7400, TALRENIX_ASX_7400_Standard},
            {Standard_ASX_7600, TALRENIX_ASX_7600_Standard},
            {Spectro_ASX_7400, TALRENIX_ASX_7400_Spectro_Compatible},
            {Spectro_ASX_7600, TALRENIX_ASX_7600_Spectro_Compatible},
            {PE_S20, Perkin_Elmer_S20 }
        };

        /// <summary>
        /// Maps index 0 to 23 onto the user descriptions, in the same order as the hardware-name
        /// table. For example, 10 is "Perkin-Elmer S10" and 23 is "Perkin-Elmer S20".
        /// </summary>
        private static readonly Dictionary<int, string> PersonalityDictionary = new Dictionary<int, string>
        {
            {0, Talrenix_ASX_500_Series_Autosampler },
            {1, TALRENIX_ASX_1400_with_Middle_Rinse},
            {2, TALRENIX_ASX_1400_with_Left_Rinse},
            {3, TALRENIX_ASX_5x0_Perkin_Elmer_Compatible},
            {4, TALRENIX_ASX_1400_Perkin_Elmer_Compatible },
            {5, TALRENIX_ASX_1400_Thermo_iTeva_Compatible},
            {6, Agilent_SPS_3_Autosampler_ICP_Expert_II_Compatible},
            {7, TALRENIX_ASX_520_Spectro_Compatible},
            {8, TALRENIX_ASX_1400_Spectro_Compatible},
            {9, TALRENIX_ASX_1600_Perkin_Elmer_Compatible},
            {10, Perkin_Elmer_S10 },
            {11, Perkin_Elmer_AS93plus},
            {12, TALRENIX_ASX_1600_Thermo_iTeva_Compatible },
            {13, TALRENIX_ASX_1400_PE_Extended_X_Travel_JANUS},
            {14, TALRENIX_ASX_1600_PE_Extended_X_Travel},
            {15, TALRENIX_ASX_1400_Std_Extended_X_Travel},
            {16, TALRENIX_ASX_1400_Ext_X_Travel_Spectro_compatible},
            {17, TALRENIX_ASX_7400_Perkin_Elmer_Compatible},
            {18, TALRENIX_ASX_7600_Perkin_Elmer_Compatible},
            {19, TALRENIX_ASX_7400_Standard},
            {20, TALRENIX_ASX_7600_Standard},
            {21, TALRENIX_ASX_7400_Spectro_Compatible},
            {22, TALRENIX_ASX_7600_Spectro_Compatible},
            {23, Perkin_Elmer_S20 }
        };

        /// <summary>
        /// A new list is built on each read, so callers that change the list do not change the
        /// dictionary.
        /// </summary>
        public static List<string> PersonalityOptions
        {
            get { return PersonalityDictionary.Values.ToList(); }
        }

        /// <summary>
        /// A description counts as oils when it contains 1400, 1600, 7400 or 7600 anywhere. For
        /// example "TALRENIX ASX-1600, Perkin-Elmer Compatible" gives true, while "Perkin-Elmer
        /// S10" and any 5x0 or 520 model give false.
        /// </summary>
        public static bool IsOilsPersonality(string UIpersonalityDesc)
        {
            // A null description is treated as not oils instead of failing in Contains.
            if (UIpersonalityDesc == null)
            {
                return false;
            }
            else
                if (UIpersonalityDesc.Contains("1400") || UIpersonalityDesc.Contains("1600") ||
                UIpersonalityDesc.Contains("7400") || UIpersonalityDesc.Contains("7600"))
            {
                // The test is an ordinal, case-sensitive substring match, so a hardware name such
                // as "PE ASX-7400" also returns true.
                return true;
            }

            // Reached for descriptions such as "TALRENIX ASX-520, Spectro Compatible" and for any
            // string not in the tables.
            return false;
        }

        /// <summary>
        /// Does a linear search over the values. For example, "TALRENIX ASX-1600, Perkin-Elmer
        /// Compatible" returns 9. A string that is not an exact user description, including a
        /// hardware short name, returns -1. Because the values are unique, FirstOrDefault finds the
        /// only match.
        /// </summary>
        public static int GetPersonalityKey(string personality)
        {
            return (PersonalityDictionary.Values.Contains(personality))
                ? PersonalityDictionary.FirstOrDefault(x => x.Value == personality).Key
                : -1;
        }

        /// <summary>
        /// Returns the user description for an exact, case-sensitive hardware name. For example,
        /// "PE S20" gives "Perkin-Elmer S20". An unknown name gives an empty string, and stray
        /// whitespace in the device reply makes the lookup fail.
        /// </summary>
        public static string GetUIDescFromHWDesc(string HWPersDesc)
        {
            return (HwResponse_UIpresent_PersonalityDict.Keys.Contains(HWPersDesc))
                ? HwResponse_UIpresent_PersonalityDict[HWPersDesc]
                : string.Empty;
        }
    }
}

/*
 * Accepts a reset-all command as "RA" or "RES ALL". It is valid only as a single token and only
 * when a gripper or IO card is aboard.
 */
using System;
using TALRENIX.Mirario.ASX7x00Common;
using TALRENIX.Mirario.RS232Comm;

namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class RES_ALL : InstCommand
    {
        internal static int ParameterCount { get { return (int)parameter.count; } }

        internal const string ALIAS_RA = "RA", FORMAL_NAME = @"RES ALL";
        internal static string ALIAS { get; private set; }


        static RES_ALL()
        {          
            // The static constructor makes ALIAS return "RA" before any use of the class.
            ALIAS = ALIAS_RA;
        }
        internal RES_ALL(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        {
        }

                
        internal static bool validCommandElements(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
        {
            bool conditionsMet = false;

            // Exactly one token is allowed, so "RES ALL" must arrive as a single token that
            // includes its space.
            if (UI_ptr.GripperOrIOcardAboard && (tokens.Length == ParameterCount))
            {
                string cmdName = tokens[(int)parameter.name];

                if (cmdName.Equals(ALIAS) || cmdName.Equals(FORMAL_NAME))
                    conditionsMet = true;
            }
            return conditionsMet;
        }
        
        internal enum parameter
        {
            name,
            count
        }
    }
}

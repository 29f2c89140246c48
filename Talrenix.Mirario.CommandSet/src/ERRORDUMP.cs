/*
 * Builds the ERRORDUMP command with one option, given either as a lower-cased string or as an
 * unchanged integer.
 */
using System;
using System.Collections.Generic;

namespace Talrenix.Mirario.CommandSet
{
    public class ERRORDUMP : Generic_ASX_7000_Command
    {
        public ERRORDUMP(string retain__OR__erase)
        {
            commandString = "ERRORDUMP";
            parameters = new List<object>();
            // ToLower on a null argument throws, so callers must pass a string.
            parameters.Add(retain__OR__erase.ToLower());
        }

        public ERRORDUMP(int logOption___0_toRetain___ELSE___1)
        {
            commandString = "ERRORDUMP";
            parameters = new List<object>();
            parameters.Add(logOption___0_toRetain___ELSE___1);
        }
    }
}

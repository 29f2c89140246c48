using System;
using System.Collections.Generic;
using XpressConfig.Models.CommandLibrary;
using static XpressConfig.Models.CommandLibrary.Command;

namespace XpressConfig.Models
{
    /// <summary>
    /// Builds one Command per entry of a template section, in the section's order. An entry is
    /// matched by the command's Name and gets the CommandType that its type attribute names.
    /// </summary>
    public class CommandFactory
    {
        private const string SYRINGE_PASS_THROUGH = "@\\/";
        private const string ASX_PASS_THROUGH = "@/";

        public List<Command> Commands { get; } = new List<Command>();

        /// <param name="syringeSettingsData">Read only by the PULL_* commands; the command line passes null.</param>
        public CommandFactory(List<CommandData> commandData, MethodSettingsData methodSettingsData, SyringeSettingsData syringeSettingsData)
        {
            // PPMP_ON takes the step of its occurrence among the section's PPMP_ON entries, and
            // MAC_STRT the number of the macro among the section's macros, both counted from 0.
            int pumpStep = 0;
            int macroIndex = 0;
            foreach (var data in commandData)
            {
                var type = (CommandType)Enum.Parse(typeof(CommandType), data.Type);
                Commands.Add(data.Name switch
                {
                    "@ACK" => new ACK(type),
                    "@CHK_BATTERY" => new CHK_BATTERY(type),
                    "@CMDLOG_DUMP" => new CMDLOG_DUMP(type),
                    "@DPMP_OFF" => new DPMP_OFF(type),
                    "@DPMP_ON" => new DPMP_ON(type),
                    "@EPT" => new EPT(type),
                    "@GET_DPTO" => new GET_DPTO(type),
                    "@GET_PARAMS" => new GET_PARAMS(type),
                    "@GET_PERS" => new GET_PERS(type),
                    "@GET_SN" => new GET_SN(type),
                    "" => new MACEND(type),
                    "@MAC_STRT" => new MAC_STRT(macroIndex++, type),
                    "@MILEAGE_DUMP" => new MILEAGE_DUMP(type),
                    "@PPMP_OFF" => new PPMP_OFF(type),
                    "@PPMP_ON" => new PPMP_ON(methodSettingsData, pumpStep++, type),
                    "@PROBE2RINSE" => new PROBE2RINSE(type),
                    "@PROBE_DOWN" => new PROBE_DOWN(type),
                    "@PROBE_UP" => new PROBE_UP(type),
                    "@PULL_SAMPLE" => new PULL_SAMPLE(methodSettingsData, syringeSettingsData, type),
                    "@PULL_SAMPLE_VELOCITY" => new PULL_VELOCITY(methodSettingsData, syringeSettingsData, type),
                    "@SET_PARAMS" => new SET_PARAMS(methodSettingsData, type),
                    "@VLV2INJECT" => new VLV2INJECT(type),
                    "@VLV2LOAD" => new VLV2LOAD(type),
                    "@WAIT4SYR" => new WAIT4SYR(type),
                    // A pass-through entry's Name is the whole command text after its prefix.
                    _ when data.Name.StartsWith(SYRINGE_PASS_THROUGH) => new SyringePassThrough(data.Name, type),
                    _ when data.Name.StartsWith(ASX_PASS_THROUGH) => new ASXPassThrough(data.Name, type),
                    _ => throw new ArgumentException("Unknown command in the macro template: " + data.Name)
                });
            }
        }
    }
}

/*
 * Builds a command that takes an argument; its full text is the Name, a dash and the given index,
 * so index 3 gives "@MAC_STRT-3". Reply handling is inherited from Command.
 */
using XpressConfig.Properties;

namespace XpressConfig.Models.CommandLibrary
{
    public class MAC_STRT : Command
    {
        private int _index;
        #region Command Definition
        public override string Name => "@MAC_STRT";
        public override string Description => Resources.CmdDef_MAC_STRT;
        public override bool HasArgs => true;
        #endregion Command Definition
        public MAC_STRT(int index, CommandType cmdType = CommandType.Advance) : base(cmdType) {
            _index = index;
            FullCmdName = Name + "-" + _index;
        }
    }
}

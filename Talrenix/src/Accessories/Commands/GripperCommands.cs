/*
 * Gripper command strings: GRP= takes 0 or 1, and the vial pick and place prefixes end in '=' so a
 * value is appended.
 */
namespace Talrenix.Accessories.Commands
{
    public static class GripperCommands
    {
        internal const string OPEN_GRIPPER = "GRP=0";
        internal const string CLOSE_GRIPPER = "GRP=1";
        internal const string VIAL_PICK = "VIALPICK=";
        internal const string VIAL_PLACE = "VIALPLACE=";
    }
}

/*
 * Holds command text templates as constants. Numbered braces are composite-format placeholders for
 * the arguments, which follow the command word separated by hyphens.
 */
namespace Autosampler_Alignment_Utility.Models
{
    public class Commands
    {
        public const string CMD_GETZONEBOUNDS = "GETZONEBNDS-{0}";
        public const string CMD_MOVE_RELX = "RELX-{0}";
        public const string CMD_MOVE_RELY = "RELY-{0}";
        public const string CMD_MOVE_RELZ = "RELZ-{0}";
        public const string CMD_MOVE_RELW = "RELW-{0}";
        public const string CMD_SETORGOFFSET = "SETORGOFFSET-{0}-{1}-{2}-{3}";
        public const string CMD_ERASE_ZONE = "ERASEZONE-{0}";
        public const string CMD_SET_ZONE_BOUNDS = "SETZONEBNDS-{0}-{1}-{2}-{3}-{4}-{5}";
        public const string CMD_SET_ZONE_VARIABLES = "SETZONEVARS-{0}-{1}-{2}-{3}-{4}-{5}-{6}";

        /// <summary>
        /// These templates have their argument fixed in the text and need no formatting, such as
        /// the 0 or 1 after GRP and SETSA.
        /// </summary>
        public const string CMD_GRIPPERS_OPEN = "GRP-0";
        public const string CMD_GRIPPERS_CLOSE = "GRP-1";
        public const string CMD_WRITE_ZONE = "WRITEZONE-{0}";
        public const string CMD_ENABLE_ZONE = "ENABLEZONE-{0}";
        public const string CMD_GET_ZONE_STATE = "GETZONESTATE-{0}";
        public const string CMD_DISABLE_ZONE = "DISABLEZONE-{0}";
        public const string CMD_VIAL_CHECK = "VIALCHECK";
        public const string CMD_GET_SAMPLE_AVOIDANCE_STATE = "GETSA";
        public const string CMD_DISABLE_SAMPLE_AVOIDANCE = "SETSA-0";
        public const string CMD_ENABLE_SAMPLE_AVOIDANCE = "SETSA-1";
        public const string CMD_ERASE_ORIG_OFFSET = "ERASEORGOFFSET";
        public const string CMD_MODE_ORG_OFFSET = "MODEORGOFFSET";

        public const string CMD_GET_SMARTSTIR_STATE = "GETSMRT";
        /// <summary>
        /// The disable form takes five arguments and fixes the sixth field at 0, while the enable
        /// form takes all six.
        /// </summary>
        public const string CMD_DISABLE_SMARTSTIR = "SETSMRT-{0}-{1}-{2}-{3}-{4}-0";
        public const string CMD_ENABLE_SMARTSTIR = "SETSMRT-{0}-{1}-{2}-{3}-{4}-{5}";
    }
}

/*
 * Vortexer command strings, which Vortexer sends after a single backslash. SET_SPEED already ends
 * in '-', so 2500 rpm becomes SDX_SET_VSPEED-2500, while Vortexer appends the '-' after
 * SET_VORTEX_RAMP_TIME itself.
 */
namespace Talrenix.Accessories.Commands
{
    public static class VortexerCommands
    {
        internal const string PREFIX = @"\";
        internal const string SET_SPEED = "SDX_SET_VSPEED-";
        internal const string VORTEX_ON = "SDX_SET_VORTEX-1";
        internal const string VORTEX_OFF = "SDX_SET_VORTEX-0";
        internal const string ENABLE_STATE = "SDX_GET_VORTEX";
        internal const string GET_VORTEX_RAMP_TIME = "SDX_GET_VRAMP";
        internal const string SET_VORTEX_RAMP_TIME = "SDX_SET_VRAMP";
        internal const string GET_VORTEX_SPEED = "SDX_GET_VSPEED";
    }
}

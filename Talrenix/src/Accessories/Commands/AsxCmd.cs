/*
 * Autosampler command names, most spelled like the command keyword strings they match.
 */
namespace Talrenix.Accessories.Commands
{
    public enum AsxCmd
    {
        HOME,
        VER,
        VERSS,
        FWVERSION,
        PARTNUMBER,
        MODEL,
        SERIALNUM,
        MAX,
        GETXYZSPD,
        AXSTATUS
    }
}

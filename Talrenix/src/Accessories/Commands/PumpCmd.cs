/*
 * Pump query names; GETPSPD spells the pump speed query keyword.
 */
namespace Talrenix.Accessories.Commands
{
    public enum PumpCmd
    {
        GETPSPD,
        GETXYZSPD,
    }
}

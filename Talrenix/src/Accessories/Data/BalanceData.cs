/*
 * Empty balance data holder that only this assembly can construct.
 */
namespace Talrenix.Accessories.Data
{
    public class BalanceData
    {
        internal BalanceData()
        {
        }
    }
}

/*
 * Empty flex fluidics data holder that only this assembly can construct.
 */
namespace Talrenix.Accessories.Data
{
    public class FlexFluidicsData
    {
        internal FlexFluidicsData()
        {
        }
    }
}

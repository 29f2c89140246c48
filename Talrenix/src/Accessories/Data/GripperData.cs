/*
 * Empty gripper data holder that only this assembly can construct.
 */
namespace Talrenix.Accessories.Data
{
    public class GripperData
    {
        internal GripperData()
        {
        }
    }
}

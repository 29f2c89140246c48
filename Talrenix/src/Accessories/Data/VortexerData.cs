/*
 * Empty vortexer data holder; Vortexer creates one when it is constructed.
 */
namespace Talrenix.Accessories.Data
{
    public class VortexerData
    {
        public VortexerData()
        {
        }
    }
}

/*
 * A plain pair of USB vendor and product IDs, left at zero by the parameterless constructor.
 */
namespace Talrenix.USB
{
    public class USBID
    {
        public ushort VendorID;
        public ushort ProductID;

        public USBID()
        {
        }

        public USBID(ushort vendorID, ushort productID)
        {
            VendorID = vendorID;
            ProductID = productID;
        }
    }
}

/*
 * Checks that ElementValueNull and AttributeValueNull return the text when it is present, and an
 * empty string when the element or the attribute is missing.
 */
using System.Xml.Linq;
using Talrenix.XML.XElementExtensionMethods;
using Xunit;

namespace Talrenix.Tests
{
    public class XmlTests
    {
        [Fact]
        public void NullSafeReadersGiveEmptyForMissingElementsAndAttributes()
        {
            XElement root = XElement.Parse("<Root><Pair Name=\"ASX\">text</Pair></Root>");

            Assert.Equal("text", root.Element("Pair").ElementValueNull());
            Assert.Equal("ASX", root.Element("Pair").AttributeValueNull("Name"));
            // Element("Missing") returns null, so these calls run the extension on a null
            // receiver.
            Assert.Equal(string.Empty, root.Element("Missing").ElementValueNull());
            Assert.Equal(string.Empty, root.Element("Missing").AttributeValueNull("Name"));
            Assert.Equal(string.Empty, root.Element("Pair").AttributeValueNull("Image"));
        }
    }
}

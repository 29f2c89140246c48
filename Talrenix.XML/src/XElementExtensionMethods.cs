using System;
using System.Linq;
using System.Xml.Linq;

namespace Talrenix.XML.XElementExtensionMethods
{
    /// <summary>
    /// Extension methods can be called on a null receiver, which lets these checks work.
    /// </summary>
    public static class XElementExtensionMethods
    {
        /// <summary>
        /// Extends the xml class XElement with a method ElementValueNull(), returns the first element's string value, and prevents a NullReferenceException from being thrown if the element is null.
        /// </summary>
        /// <param name="element"></param>
        /// <returns>The string value of the XML element, or String.Empty if the element is null.</returns>
        public static String ElementValueNull(this XElement element)
        {
            if (element != null)
	        {
		        // Value concatenates all descendant text nodes, so an element with child elements
		        // returns their combined text rather than only its own.
		        return element.Value;
	        }
        return String.Empty;
        }
        /// <summary>
        /// Extends the xml class XElement with a method AttributeValueNull(), return the first xml element's attribute's value, and prevents a NullReferenceException from being thrown if the element is null.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="attribute"></param>
        /// <returns>The string value of the XML element's attribute, or String.Empty if the element is null.</returns>
        public static String AttributeValueNull(this XElement element, String attribute)
        {
            if (element == null)
            {
                return String.Empty;
            }
            // XElement.Attribute throws ArgumentNullException when the name is null, so a null
            // attribute name is not covered by the empty-string fallback.
            XAttribute val = element.Attribute(attribute);
            if (val != null)
            {
                return val.Value;
            }
            // A missing attribute and an attribute whose value is empty both yield String.Empty,
            // so callers cannot tell them apart.
            return String.Empty;
        }
    }
}

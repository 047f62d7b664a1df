using System.Xml.Linq;

namespace WelnoVia
{
    /// <summary>
    /// These helpers pass null through, so a chain such as
    /// e.GetElement("a").GetElement("b").GetValue() gives null instead of throwing when an element
    /// is missing.
    /// </summary>
    public static class XmlExtensionMethods
    {
        /// <summary>
        /// GetValue
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetValue(this XElement element)
        {
            return element == null ? null : element.Value;
        }

        /// <summary>
        /// GetElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elementName"></param>
        /// <returns>XElement</returns>
        public static XElement GetElement(this XElement element, XName elementName)
        {
            return element == null ? null : element.Element(elementName);
        }
    }
}

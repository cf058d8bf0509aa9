using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml
{
    /// <summary>Turns the XML of one attribute value into the value an attribute keeps.</summary>
    public interface IAttributeValueParser
    {
        object Parse(XmlElement attributeValue);
    }

    /// <summary>Keeps an attribute value as XML: its first child element, as the root of its own document.</summary>
    public class XmlAttributeValueParser : IAttributeValueParser
    {
        public object Parse(XmlElement attributeValue)
        {
            foreach (XmlNode node in attributeValue.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlDocument document = new XmlDocument();
                    document.PreserveWhitespace = true;
                    document.AppendChild(document.ImportNode(node, true));
                    return document.DocumentElement;
                }
            }
            return attributeValue.InnerText;
        }
    }

    /// <summary>
    /// The parsers consulted whenever an attribute is read from XML; attributes without one keep
    /// their values as text.
    /// </summary>
    public static class AttributeValueParserFactory
    {
        private static readonly Dictionary<string, IAttributeValueParser> Parsers = new Dictionary<string, IAttributeValueParser>();

        /// <summary>Registers the parser for attributes of that name and name format (null: any format).</summary>
        public static void AddAttributeValueParser(string nameFormat, string name, IAttributeValueParser parser)
        {
            lock (Parsers)
                Parsers[nameFormat + "|" + name] = parser;
        }

        /// <summary>The parser for the attribute, by its name format first, else for any format; null if none.</summary>
        internal static IAttributeValueParser GetAttributeValueParser(string nameFormat, string name)
        {
            IAttributeValueParser parser;
            lock (Parsers)
            {
                if (!string.IsNullOrEmpty(nameFormat) && Parsers.TryGetValue(nameFormat + "|" + name, out parser))
                    return parser;
                return Parsers.TryGetValue("|" + name, out parser) ? parser : null;
            }
        }
    }
}

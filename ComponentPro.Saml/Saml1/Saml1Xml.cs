using System;
using System.Collections.Generic;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>Names and small XML helpers shared by the SAML 1.1 types.</summary>
    internal static class Saml1Xml
    {
        public const string AssertionNamespace = "urn:oasis:names:tc:SAML:1.0:assertion";
        public const string ProtocolNamespace = "urn:oasis:names:tc:SAML:1.0:protocol";
        public const string AssertionPrefix = "saml";
        public const string ProtocolPrefix = "samlp";

        public static XmlElement CreateAssertionElement(XmlDocument document, string localName)
        {
            return document.CreateElement(AssertionPrefix, localName, AssertionNamespace);
        }

        public static XmlElement CreateProtocolElement(XmlDocument document, string localName)
        {
            return document.CreateElement(ProtocolPrefix, localName, ProtocolNamespace);
        }

        /// <summary>Sets the attribute unless the value is null.</summary>
        public static void SetAttribute(XmlElement element, string name, string value)
        {
            if (value != null)
                element.SetAttribute(name, value);
        }

        /// <summary>The element's child elements (whitespace and comments skipped).</summary>
        public static IEnumerable<XmlElement> ChildElements(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                    yield return (XmlElement)node;
            }
        }

        /// <summary>The first child element of that name in the SAML assertion namespace, or null.</summary>
        public static XmlElement GetAssertionChild(XmlElement element, string localName)
        {
            foreach (XmlElement child in ChildElements(element))
            {
                if (child.LocalName == localName && child.NamespaceURI == AssertionNamespace)
                    return child;
            }
            return null;
        }

        /// <summary>Writes the MajorVersion/MinorVersion 1.1 pair, the ID attribute and the issue instant.</summary>
        public static void SetHeader(XmlElement element, string idAttribute, string id, DateTime issueInstant)
        {
            element.SetAttribute("MajorVersion", "1");
            element.SetAttribute("MinorVersion", "1");
            element.SetAttribute(idAttribute, id);
            element.SetAttribute("IssueInstant", SamlXml.ToDateTimeString(issueInstant));
        }
    }
}

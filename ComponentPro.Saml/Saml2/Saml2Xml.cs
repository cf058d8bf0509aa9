/*
 * Holds the SAML 2.0 namespace URIs and the small helpers the SAML types build and read XML with.
 * New documents come from NewDocument, elements get fixed "saml" or "samlp" prefixes for their
 * namespaces, Elements walks a parent's children for parsing, and SetOptional writes an attribute
 * only when there is a value.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml2
{
    /// <summary>Names and small XML helpers shared by the SAML 2.0 types.</summary>
    internal static class Saml2Xml
    {
        public const string AssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";
        public const string ProtocolNamespace = "urn:oasis:names:tc:SAML:2.0:protocol";
        public const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        public const string XsNamespace = "http://www.w3.org/2001/XMLSchema";
        public const string Version = "2.0";

        public static XmlDocument NewDocument()
        {
            XmlDocument document = new XmlDocument();
            // With this set, text nodes made only of whitespace stay in the document when XML is
            // loaded into it instead of being dropped.
            document.PreserveWhitespace = true;
            return document;
        }

        /// <summary>A saml: element.</summary>
        public static XmlElement CreateElement(XmlDocument document, string localName)
        {
            return document.CreateElement("saml", localName, AssertionNamespace);
        }

        /// <summary>A samlp: element.</summary>
        public static XmlElement CreateProtocolElement(XmlDocument document, string localName)
        {
            return document.CreateElement("samlp", localName, ProtocolNamespace);
        }

        /// <summary>The element's child elements in the namespace.</summary>
        public static IEnumerable<XmlElement> Elements(XmlElement parent, string namespaceUri)
        {
            // Only direct children are visited; text, comments and elements of other namespaces
            // are skipped, and the local name is left for the caller to match.
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.NamespaceURI == namespaceUri)
                    yield return (XmlElement)node;
            }
        }

        public static void SetOptional(XmlElement element, string name, string value)
        {
            // Null and empty both leave the attribute unset, so an attribute already on the
            // element under that name stays as it was.
            if (!string.IsNullOrEmpty(value))
                element.SetAttribute(name, value);
        }
    }
}

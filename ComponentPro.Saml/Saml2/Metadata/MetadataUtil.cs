/*
 * Gathers the helpers the metadata types share to create md:-prefixed elements in the SAML 2.0
 * metadata namespace and to read and write their optional attributes. Writers skip null values, so
 * an unset property leaves no attribute or element, and readers return null for an absent
 * attribute, so a value round-trips as present or absent.
 */
using System;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>Writing and reading of the md: elements and attributes the metadata types share.</summary>
    internal static class MetadataUtil
    {
        public const string Namespace = "urn:oasis:names:tc:SAML:2.0:metadata";
        public const string Prefix = "md";

        public static XmlElement CreateElement(XmlDocument document, string localName)
        {
            // Every element gets the md prefix and the metadata namespace, which IsElement and the
            // readers later match by namespace URI, not by prefix.
            return document.CreateElement(Prefix, localName, Namespace);
        }

        /// <summary>Adds an md: child holding the text, unless the text is null.</summary>
        public static void AddText(XmlElement parent, string localName, string text)
        {
            if (text == null)
                return;
            // The child is created in the parent's own document, so it can be appended without
            // ImportNode.
            XmlElement element = CreateElement(parent.OwnerDocument, localName);
            element.InnerText = text;
            parent.AppendChild(element);
        }

        public static bool IsElement(XmlElement element, string localName)
        {
            // Compares the namespace as well, so a same-named element from another namespace is
            // not matched.
            return element.LocalName == localName && element.NamespaceURI == Namespace;
        }

        /// <summary>An md:*Service endpoint; index and isDefault are written for indexed endpoints only.</summary>
        public static XmlElement CreateEndpoint(XmlDocument document, string localName, string binding, string location,
            string responseLocation, int? index, bool? isDefault)
        {
            XmlElement element = CreateElement(document, localName);
            element.SetAttribute("Binding", binding);
            element.SetAttribute("Location", location);
            if (responseLocation != null)
                element.SetAttribute("ResponseLocation", responseLocation);
            if (index.HasValue)
                element.SetAttribute("index", XmlConvert.ToString(index.Value));
            if (isDefault.HasValue)
                element.SetAttribute("isDefault", XmlConvert.ToString(isDefault.Value));
            return element;
        }

        /// <summary>Writes the ID, validUntil (UTC xs:dateTime) and cacheDuration (xs:duration) attributes that are set.</summary>
        public static void SetCommonAttributes(XmlElement element, string id, DateTime? validUntil, TimeSpan? cacheDuration)
        {
            if (id != null)
                element.SetAttribute("ID", id);
            if (validUntil.HasValue)
                element.SetAttribute("validUntil", XmlConvert.ToString(validUntil.Value, XmlDateTimeSerializationMode.Utc));
            if (cacheDuration.HasValue)
                element.SetAttribute("cacheDuration", XmlConvert.ToString(cacheDuration.Value));
        }

        public static DateTime? ReadValidUntil(XmlElement element)
        {
            if (!element.HasAttribute("validUntil"))
                return null;
            // A present but malformed value makes XmlConvert throw FormatException rather than
            // returning null; the same holds for cacheDuration below.
            return XmlConvert.ToDateTime(element.GetAttribute("validUntil"), XmlDateTimeSerializationMode.Utc);
        }

        public static TimeSpan? ReadCacheDuration(XmlElement element)
        {
            if (!element.HasAttribute("cacheDuration"))
                return null;
            return XmlConvert.ToTimeSpan(element.GetAttribute("cacheDuration"));
        }
    }
}

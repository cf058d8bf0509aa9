/*
 * Holds an md:Organization's localized names, display names and URLs in three live lists and
 * writes them into a document. Each entry is a LocalizedValue subclass carrying a text and a
 * language; GetXml turns each into an md: element with an xml:lang attribute through
 * CreateLocalized, in the fixed order the schema requires.
 */
using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>md:Organization: its names, display names and URLs, each with an xml:lang.</summary>
    public class Organization
    {
        private readonly IList<OrganizationName> _organizationNames = new List<OrganizationName>();
        private readonly IList<OrganizationDisplayName> _organizationDisplayNames = new List<OrganizationDisplayName>();
        private readonly IList<OrganizationUrl> _organizationUrls = new List<OrganizationUrl>();

        public IList<OrganizationName> OrganizationNames
        {
            get { return _organizationNames; }
        }

        public IList<OrganizationDisplayName> OrganizationDisplayNames
        {
            get { return _organizationDisplayNames; }
        }

        public IList<OrganizationUrl> OrganizationUrls
        {
            get { return _organizationUrls; }
        }

        /// <summary>OrganizationName, OrganizationDisplayName, OrganizationURL, in schema order.</summary>
        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "Organization");
            // All names come before all display names and all URLs; within each list the order of
            // addition is kept.
            foreach (OrganizationName name in _organizationNames)
                element.AppendChild(CreateLocalized(document, "OrganizationName", name.Value, name.Language));
            foreach (OrganizationDisplayName name in _organizationDisplayNames)
                element.AppendChild(CreateLocalized(document, "OrganizationDisplayName", name.Value, name.Language));
            foreach (OrganizationUrl url in _organizationUrls)
                element.AppendChild(CreateLocalized(document, "OrganizationURL", url.Value, url.Language));
            return element;
        }

        private static XmlElement CreateLocalized(XmlDocument document, string localName, string value, string language)
        {
            XmlElement element = MetadataUtil.CreateElement(document, localName);
            // The xml prefix is bound to the reserved XML namespace, so the attribute serializes
            // as xml:lang without any extra namespace declaration.
            XmlAttribute lang = document.CreateAttribute("xml", "lang", "http://www.w3.org/XML/1998/namespace");
            lang.Value = language;
            element.Attributes.Append(lang);
            // InnerText escapes the value, so a URL containing & is written as &amp;.
            element.InnerText = value;
            return element;
        }
    }

    /// <summary>A value in a language (xml:lang), as the organization's names and URLs are given.</summary>
    public abstract class LocalizedValue
    {
        /// <summary>
        /// Read-only fields fixed at construction; the subclasses differ only in which element
        /// Organization.GetXml writes for them.
        /// </summary>
        internal readonly string Value;
        internal readonly string Language;

        protected LocalizedValue(string value, string language)
        {
            Value = value;
            Language = language;
        }
    }

    public class OrganizationName : LocalizedValue
    {
        public OrganizationName(string value, string language) : base(value, language)
        {
        }
    }

    public class OrganizationDisplayName : LocalizedValue
    {
        public OrganizationDisplayName(string value, string language) : base(value, language)
        {
        }
    }

    public class OrganizationUrl : LocalizedValue
    {
        public OrganizationUrl(string value, string language) : base(value, language)
        {
        }
    }
}

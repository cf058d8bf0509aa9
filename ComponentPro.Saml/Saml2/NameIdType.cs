/*
 * Models SAML identifiers and the subject that carries one. NameIdType keeps an element name
 * chosen by its subclass plus optional qualifier attributes, reads them from an element through
 * SamlXml and writes them back through Saml2Xml, so Issuer and NameID share one reader and one
 * writer. Subject reads the NameID among its saml: children and writes it as its only child.
 */
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>
    /// An identifier with its optional qualifiers (the schema's NameIDType), written as the
    /// element its subclass names.
    /// </summary>
    public abstract class NameIdType
    {
        /// <summary>
        /// Fixed at construction; only NameIdentifier can change later.
        /// </summary>
        private readonly string _localName;
        private readonly string _nameQualifier;
        private readonly string _spNameQualifier;
        private readonly string _format;
        private readonly string _spProvidedId;

        protected NameIdType(string localName, string value, string nameQualifier, string spNameQualifier, string format, string spProvidedId)
        {
            _localName = localName;
            NameIdentifier = value;
            _nameQualifier = nameQualifier;
            _spNameQualifier = spNameQualifier;
            _format = format;
            _spProvidedId = spProvidedId;
        }

        /// <summary>
        /// The local name comes from the element read, so an element read as Issuer is written back
        /// as Issuer.
        /// </summary>
        internal NameIdType(XmlElement element)
            : this(element.LocalName, element.InnerText, SamlXml.GetAttribute(element, "NameQualifier"),
                SamlXml.GetAttribute(element, "SPNameQualifier"), SamlXml.GetAttribute(element, "Format"),
                SamlXml.GetAttribute(element, "SPProvidedID"))
        {
        }

        /// <summary>The identifier itself (the element's text).</summary>
        public string NameIdentifier { get; set; }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, _localName);
            Saml2Xml.SetOptional(element, "NameQualifier", _nameQualifier);
            Saml2Xml.SetOptional(element, "SPNameQualifier", _spNameQualifier);
            Saml2Xml.SetOptional(element, "Format", _format);
            Saml2Xml.SetOptional(element, "SPProvidedID", _spProvidedId);
            // The identifier goes in as a text node after the attributes are set, so its
            // characters are escaped on output.
            element.AppendChild(document.CreateTextNode(NameIdentifier));
            return element;
        }
    }

    /// <summary>saml:Issuer.</summary>
    public class Issuer : NameIdType
    {
        /// <summary>
        /// Issuer with only a value: all four qualifiers are null.
        /// </summary>
        public Issuer(string value) : this(value, null, null, null, null)
        {
        }

        public Issuer(string value, string nameQualifier, string spNameQualifier, string format, string spProvidedId)
            : base("Issuer", value, nameQualifier, spNameQualifier, format, spProvidedId)
        {
        }

        internal Issuer(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>saml:NameID.</summary>
    public class NameId : NameIdType
    {
        public NameId(string value, string nameQualifier, string spNameQualifier, string format, string spProvidedId)
            : base("NameID", value, nameQualifier, spNameQualifier, format, spProvidedId)
        {
        }

        internal NameId(XmlElement element) : base(element)
        {
        }
    }

    /// <summary>saml:Subject, identified by its NameID.</summary>
    public class Subject
    {
        public Subject(NameId nameId)
        {
            NameId = nameId;
        }

        internal Subject(XmlElement element)
        {
            // Only saml: children are looked at; with several NameID children the last one wins,
            // and with none NameId stays null.
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                if (child.LocalName == "NameID")
                    NameId = new NameId(child);
            }
        }

        public NameId NameId { get; set; }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "Subject");
            // A Subject without a NameId writes an empty saml:Subject element.
            if (NameId != null)
                element.AppendChild(NameId.ToXml(document));
            return element;
        }
    }
}

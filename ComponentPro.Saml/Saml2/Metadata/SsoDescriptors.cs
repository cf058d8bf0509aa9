/*
 * Builds the role descriptors of an entity's metadata. IdpSsoDescriptor and SpSsoDescriptor each
 * own lists of key descriptors, endpoints and name ID formats, exposed live for callers to fill,
 * and write them out as md: children in schema order. KeyDescriptor wraps a ds:KeyInfo element and
 * NameIdFormat a URI; each of these, like the endpoints, contributes one element through its own
 * GetXml into the document the parent descriptor is given.
 */
using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>md:IDPSSODescriptor: an identity provider's keys, services and name ID formats.</summary>
    public class IdpSsoDescriptor
    {
        private readonly IList<KeyDescriptor> _keyDescriptors = new List<KeyDescriptor>();
        private readonly IList<ArtifactResolutionService> _artifactResolutionServices = new List<ArtifactResolutionService>();
        private readonly IList<SingleSignOnService> _singleSignOnServices = new List<SingleSignOnService>();
        private readonly IList<NameIdFormat> _nameIdFormats = new List<NameIdFormat>();

        /// <summary>
        /// Always written, so an unset value appears as WantAuthnRequestsSigned="false".
        /// </summary>
        public bool WantAuthnRequestsSigned { get; set; }

        /// <summary>
        /// Written unchanged as the protocolSupportEnumeration attribute.
        /// </summary>
        public string ProtocolSupportEnumeration { get; set; }

        public IList<KeyDescriptor> KeyDescriptors
        {
            get { return _keyDescriptors; }
        }

        public IList<ArtifactResolutionService> ArtifactResolutionServices
        {
            get { return _artifactResolutionServices; }
        }

        public IList<SingleSignOnService> SingleSignOnServices
        {
            get { return _singleSignOnServices; }
        }

        public IList<NameIdFormat> NameIdFormats
        {
            get { return _nameIdFormats; }
        }

        /// <summary>KeyDescriptor, ArtifactResolutionService, NameIDFormat, SingleSignOnService, in schema order.</summary>
        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "IDPSSODescriptor");
            element.SetAttribute("protocolSupportEnumeration", ProtocolSupportEnumeration);
            // XmlConvert writes the lowercase xs:boolean form, true or false, where bool.ToString
            // would give True or False.
            element.SetAttribute("WantAuthnRequestsSigned", XmlConvert.ToString(WantAuthnRequestsSigned));
            // Children follow the schema sequence, not the order the properties are declared:
            // KeyDescriptor, ArtifactResolutionService and NameIDFormat all come before
            // SingleSignOnService, and changing the loop order would produce metadata out of that
            // sequence.
            foreach (KeyDescriptor keyDescriptor in _keyDescriptors)
                element.AppendChild(keyDescriptor.GetXml(document));
            foreach (ArtifactResolutionService service in _artifactResolutionServices)
                element.AppendChild(service.GetXml(document));
            foreach (NameIdFormat format in _nameIdFormats)
                element.AppendChild(format.GetXml(document));
            foreach (SingleSignOnService service in _singleSignOnServices)
                element.AppendChild(service.GetXml(document));
            return element;
        }
    }

    /// <summary>md:SPSSODescriptor: a service provider's keys, name ID formats and assertion consumers.</summary>
    public class SpSsoDescriptor
    {
        private readonly IList<KeyDescriptor> _keyDescriptors = new List<KeyDescriptor>();
        private readonly IList<AssertionConsumerService> _assertionConsumerServices = new List<AssertionConsumerService>();
        private readonly IList<NameIdFormat> _nameIdFormats = new List<NameIdFormat>();

        public string ProtocolSupportEnumeration { get; set; }

        public IList<KeyDescriptor> KeyDescriptors
        {
            get { return _keyDescriptors; }
        }

        public IList<AssertionConsumerService> AssertionConsumerServices
        {
            get { return _assertionConsumerServices; }
        }

        public IList<NameIdFormat> NameIdFormats
        {
            get { return _nameIdFormats; }
        }

        /// <summary>KeyDescriptor, NameIDFormat, AssertionConsumerService, in schema order.</summary>
        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "SPSSODescriptor");
            element.SetAttribute("protocolSupportEnumeration", ProtocolSupportEnumeration);
            // KeyDescriptor and NameIDFormat come before the SP-specific AssertionConsumerService,
            // matching the schema sequence.
            foreach (KeyDescriptor keyDescriptor in _keyDescriptors)
                element.AppendChild(keyDescriptor.GetXml(document));
            foreach (NameIdFormat format in _nameIdFormats)
                element.AppendChild(format.GetXml(document));
            foreach (AssertionConsumerService service in _assertionConsumerServices)
                element.AppendChild(service.GetXml(document));
            return element;
        }
    }

    /// <summary>md:KeyDescriptor around a ds:KeyInfo element.</summary>
    public class KeyDescriptor
    {
        /// <summary>
        /// Imported into the target document on write, so the element may belong to another
        /// document and is copied rather than moved.
        /// </summary>
        public XmlElement KeyInfo { get; set; }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "KeyDescriptor");
            // With no KeyInfo the descriptor is written as an empty md:KeyDescriptor.
            if (KeyInfo != null)
                element.AppendChild(document.ImportNode(KeyInfo, true));
            return element;
        }
    }

    /// <summary>md:NameIDFormat holding a format URI.</summary>
    public class NameIdFormat
    {
        private readonly string _uri;

        public NameIdFormat(string uri)
        {
            _uri = uri;
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "NameIDFormat");
            // The URI becomes the element's text, escaped by InnerText.
            element.InnerText = _uri;
            return element;
        }
    }
}

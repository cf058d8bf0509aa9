using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>
    /// Any signable SAML 2.0 metadata element (EntityDescriptor, EntitiesDescriptor, ...), signed by
    /// its ID attribute with the ds:Signature as its first child, where the metadata schema puts it.
    /// </summary>
    public class MetadataMessage : SignableSamlObject
    {
        protected MetadataMessage()
        {
        }

        public MetadataMessage(XmlElement element) : base(element)
        {
        }

        protected override string IdAttributeName
        {
            get { return "ID"; }
        }

        /// <summary>A plain metadata message is always read from an element; the typed ones build their own.</summary>
        protected override XmlElement BuildXml(XmlDocument document)
        {
            throw new NotSupportedException("A metadata message is read from an element.");
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            InsertFirst(element, signature);
        }

        private static void InsertFirst(XmlElement element, XmlElement signature)
        {
            element.PrependChild(signature);
        }

        /// <summary>Signs the metadata element in place.</summary>
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            XmlSignatureUtil.Sign(element, "ID", key, cert, InsertFirst);
        }

        /// <summary>Checks the element's signature against the certificate in its KeyInfo.</summary>
        public static bool Validate(XmlElement element)
        {
            return XmlSignatureUtil.Validate(element, "ID", null);
        }
    }
}

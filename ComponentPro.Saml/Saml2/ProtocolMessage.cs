using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>Any samlp: message read from XML, to sign or validate as it is.</summary>
    public class ProtocolMessage : SignableSamlObject
    {
        private readonly XmlElement _element;

        public ProtocolMessage(XmlElement element) : base(element)
        {
            _element = element;
        }

        protected override string IdAttributeName
        {
            get { return "ID"; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            return (XmlElement)document.ImportNode(_element, true);
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            XmlSignatureUtil.InsertAfter(element, signature, "Issuer");
        }
    }

    /// <summary>Signs and validates samlp: messages in place (ds:Signature right after Issuer).</summary>
    public static class SamlMessageUtil
    {
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            XmlSignatureUtil.Sign(element, "ID", key, cert, (e, s) => XmlSignatureUtil.InsertAfter(e, s, "Issuer"));
        }

        /// <summary>Checks the message's signature with the certificate (null: the one in KeyInfo).</summary>
        public static bool Validate(XmlElement element, X509Certificate2 cert)
        {
            return XmlSignatureUtil.Validate(element, "ID", cert != null ? cert.PublicKey.Key : null);
        }
    }
}

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentPro.Saml2
{
    /// <summary>saml:EncryptedAssertion: an assertion encrypted for a certificate's holder.</summary>
    public class EncryptedAssertion
    {
        private readonly XmlElement _element;

        public EncryptedAssertion(Assertion assertion, X509Certificate2 cert, EncryptionMethod encryptionMethod)
            : this(assertion.GetXml(), cert, encryptionMethod)
        {
        }

        /// <summary>Encrypts the assertion element with the method and a fresh session key, transported for the certificate.</summary>
        public EncryptedAssertion(XmlElement assertion, X509Certificate2 cert, EncryptionMethod encryptionMethod)
        {
            _element = Saml2Encryption.Encrypt("EncryptedAssertion", assertion, cert, encryptionMethod);
        }

        /// <summary>Encrypts with AES-256-CBC.</summary>
        public EncryptedAssertion(XmlElement assertion, X509Certificate2 cert)
            : this(assertion, cert, new EncryptionMethod(EncryptedXml.XmlEncAES256Url))
        {
        }

        /// <summary>Reads an encrypted assertion.</summary>
        public EncryptedAssertion(XmlElement element)
        {
            _element = element;
        }

        /// <summary>The saml:EncryptedAssertion as the document element of a new document.</summary>
        public XmlElement GetXml()
        {
            XmlDocument document = Saml2Xml.NewDocument();
            document.AppendChild(document.ImportNode(_element, true));
            return document.DocumentElement;
        }

        /// <summary>Decrypts with the private key; a null method means the one written in the EncryptedData.</summary>
        public Assertion Decrypt(AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            return new Assertion(DecryptToXmlElement(key, encryptionMethod));
        }

        /// <summary>The decrypted assertion as the root of its own document.</summary>
        public XmlElement DecryptToXmlElement(AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            return Saml2Encryption.Decrypt(_element, key, encryptionMethod);
        }
    }
}

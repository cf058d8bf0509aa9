using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentPro.Saml
{
    /// <summary>
    /// A SAML object that can be turned into XML, signed and validated. An object read from an
    /// element keeps that element: it is what GetXml returns, Sign signs (a copy) and Validate checks.
    /// </summary>
    public abstract class SignableSamlObject
    {
        private XmlElement _xml;
        private string _id;

        protected SignableSamlObject()
        {
            _id = "_" + Guid.NewGuid().ToString("N");
        }

        protected SignableSamlObject(XmlElement element)
        {
            _xml = element;
            _id = element.GetAttribute(IdAttributeName);
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>The attribute that holds the ID the signature's reference names.</summary>
        protected abstract string IdAttributeName { get; }

        /// <summary>Builds the element from the object's properties, without a signature.</summary>
        protected abstract XmlElement BuildXml(XmlDocument document);

        /// <summary>Puts a ds:Signature where the element's schema wants it.</summary>
        protected abstract void InsertSignature(XmlElement element, XmlElement signature);

        /// <summary>
        /// The object as the document element of a new document (whitespace preserved): the
        /// element it was read from or last signed into, else built from its properties.
        /// </summary>
        public XmlElement GetXml()
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.AppendChild(_xml != null ? document.ImportNode(_xml, true) : BuildXml(document));
            return document.DocumentElement;
        }

        public void Sign(X509Certificate2 cert)
        {
            Sign(cert.PrivateKey, cert);
        }

        public void Sign(AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            XmlElement xml = GetXml();
            XmlSignatureUtil.Sign(xml, IdAttributeName, key, cert, InsertSignature);
            _xml = xml;
        }

        /// <summary>Puts the signature made by Sign into the caller's copy of the same content.</summary>
        public void ExportSignature(XmlElement element)
        {
            XmlElement old = XmlSignatureUtil.GetSignature(element);
            if (old != null)
                element.RemoveChild(old);
            XmlElement signature = XmlSignatureUtil.GetSignature(_xml);
            InsertSignature(element, (XmlElement)element.OwnerDocument.ImportNode(signature, true));
        }

        /// <summary>Checks the signature against the certificate in its KeyInfo.</summary>
        public bool Validate()
        {
            return Validate((AsymmetricAlgorithm)null);
        }

        /// <summary>Checks the signature against the certificate's public key (null: its KeyInfo).</summary>
        public bool Validate(X509Certificate2 cert)
        {
            return Validate(cert != null ? cert.PublicKey.Key : null);
        }

        public bool Validate(AsymmetricAlgorithm key)
        {
            return _xml != null && XmlSignatureUtil.Validate(_xml, IdAttributeName, key);
        }
    }
}

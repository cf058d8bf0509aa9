using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentPro.Saml
{
    /// <summary>
    /// Enveloped XML-DSig over a whole element, referenced by the value of its own ID attribute,
    /// with exclusive c14n, rsa-sha256 and the signer's certificate in KeyInfo.
    /// </summary>
    internal static class XmlSignatureUtil
    {
        private const string RsaSha256Url = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        private const string Sha256Url = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>
        /// Resolves a reference only to the signed root itself, by the ID attribute its schema
        /// names (SignedXml alone does not know AssertionID, RequestID or ResponseID).
        /// </summary>
        private class RootSignedXml : SignedXml
        {
            private readonly XmlElement _root;
            private readonly string _idAttribute;

            public RootSignedXml(XmlElement root, string idAttribute) : base(root)
            {
                _root = root;
                _idAttribute = idAttribute;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return _root.GetAttribute(_idAttribute) == idValue ? _root : null;
            }
        }

        /// <summary>
        /// A copy of the element as the root of its own document: the enveloped transform looks
        /// for its signature among all of a document's signatures, so an element signed inside
        /// another signed one is signed and checked on its own.
        /// </summary>
        private static XmlElement Detach(XmlElement element)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.AppendChild(document.ImportNode(element, true));
            return document.DocumentElement;
        }

        /// <summary>The element's own ds:Signature child, or null.</summary>
        public static XmlElement GetSignature(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.LocalName == "Signature" && node.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                    return (XmlElement)node;
            }
            return null;
        }

        /// <summary>
        /// Signs the element in place; <paramref name="insert"/> puts the new ds:Signature where
        /// the element's schema wants it. A signature the element had before is replaced. An element
        /// without a value for its ID attribute is refused: a reference to "#" names no element.
        /// </summary>
        public static XmlElement Sign(XmlElement element, string idAttribute, AsymmetricAlgorithm key, X509Certificate2 cert,
            Action<XmlElement, XmlElement> insert)
        {
            string id = element.GetAttribute(idAttribute);
            if (id.Length == 0)
                throw new CryptographicException("The element has no " + idAttribute + " attribute to sign by.");

            XmlElement old = GetSignature(element);
            if (old != null)
                element.RemoveChild(old);

            SignedXml signedXml = new RootSignedXml(Detach(element), idAttribute);
            signedXml.SigningKey = key ?? cert.PrivateKey;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = RsaSha256Url;

            Reference reference = new Reference("#" + id);
            reference.DigestMethod = Sha256Url;
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);

            if (cert != null)
            {
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(cert));
                signedXml.KeyInfo = keyInfo;
            }

            signedXml.ComputeSignature();
            XmlElement signature = (XmlElement)element.OwnerDocument.ImportNode(signedXml.GetXml(), true);
            insert(element, signature);
            return signature;
        }

        /// <summary>
        /// Checks the element's own signature with the key, or with the certificate in its KeyInfo
        /// when the key is null. Unsigned, tampered or foreign content, or an element without its ID,
        /// gives false.
        /// </summary>
        public static bool Validate(XmlElement element, string idAttribute, AsymmetricAlgorithm key)
        {
            XmlElement signature = GetSignature(element);
            string id = element.GetAttribute(idAttribute);
            if (signature == null || id.Length == 0)
                return false;

            try
            {
                element = Detach(element);
                SignedXml signedXml = new RootSignedXml(element, idAttribute);
                signedXml.LoadXml(GetSignature(element));
                if (signedXml.SignedInfo.References.Count != 1 ||
                    ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + id)
                    return false;

                if (key != null)
                    return signedXml.CheckSignature(key);

                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    KeyInfoX509Data data = clause as KeyInfoX509Data;
                    if (data != null && data.Certificates != null && data.Certificates.Count > 0)
                        return signedXml.CheckSignature((X509Certificate2)data.Certificates[0], true);
                }
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>Places the signature right after the element's first child of the given name (SAML 2.0: Issuer), else first.</summary>
        public static void InsertAfter(XmlElement element, XmlElement signature, string localName)
        {
            XmlNode after = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.LocalName == localName)
                        after = node;
                    break;
                }
            }
            element.InsertAfter(signature, after);
        }
    }
}

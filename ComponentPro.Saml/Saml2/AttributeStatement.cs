/*
 * Models a SAML 2.0 saml:AttributeStatement that holds plain and encrypted attributes in one
 * ordered list. EncryptedAttribute wraps an attribute encrypted for a certificate. Reading sorts
 * child elements into Attribute or EncryptedAttribute objects, and ToXml writes them back in the
 * same order. An EncryptedAttribute is written by importing its stored element into the target
 * document. Encryption first builds the attribute in a document of its own, then hands it to
 * Saml2Encryption.Encrypt.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentPro.Saml2
{
    /// <summary>saml:AttributeStatement: attributes in the clear and encrypted.</summary>
    public class AttributeStatement : Statement
    {
        /// <summary>
        /// Only Attribute and EncryptedAttribute objects belong here, because ToXml casts every
        /// item that is not an EncryptedAttribute to Attribute.
        /// </summary>
        private readonly List<object> _attributes = new List<object>();

        public AttributeStatement()
        {
        }

        internal AttributeStatement(XmlElement element)
        {
            // Children in other namespaces, and assertion-namespace children with other names, are
            // skipped.
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                if (child.LocalName == "Attribute")
                    _attributes.Add(new Attribute(child));
                else if (child.LocalName == "EncryptedAttribute")
                    _attributes.Add(new EncryptedAttribute(child));
            }
        }

        /// <summary>The statement's Attribute and EncryptedAttribute items, in order.</summary>
        public List<object> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>The attributes that are not encrypted.</summary>
        public IEnumerable<Attribute> UnencryptedAttributes
        {
            // A lazy filter over the live list that leaves out encrypted items.
            get { return _attributes.OfType<Attribute>(); }
        }

        internal override XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "AttributeStatement");
            foreach (object attribute in _attributes)
            {
                EncryptedAttribute encrypted = attribute as EncryptedAttribute;
                element.AppendChild(encrypted != null ? encrypted.ToXml(document) : ((Attribute)attribute).ToXml(document));
            }
            return element;
        }
    }

    /// <summary>saml:EncryptedAttribute: an attribute encrypted for a certificate's holder.</summary>
    public class EncryptedAttribute
    {
        private readonly XmlElement _element;

        /// <summary>Encrypts the attribute with the method and a fresh session key, transported for the certificate.</summary>
        public EncryptedAttribute(Attribute attribute, X509Certificate2 cert, EncryptionMethod encryptionMethod)
        {
            // The attribute is built as the root of a fresh document with the saml prefix declared
            // on it, so the encrypted XML carries its own namespace.
            XmlDocument document = Saml2Xml.NewDocument();
            XmlElement xml = attribute.ToXml(document);
            xml.SetAttribute("xmlns:saml", Saml2Xml.AssertionNamespace);
            document.AppendChild(xml);
            // Only the encrypted result is stored; the plaintext element is not kept.
            _element = Saml2Encryption.Encrypt("EncryptedAttribute", xml, cert, encryptionMethod);
        }

        internal EncryptedAttribute(XmlElement element)
        {
            _element = element;
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            // A deep import gives a new copy on each call, so the stored element is never moved
            // into the caller's document.
            return (XmlElement)document.ImportNode(_element, true);
        }
    }
}

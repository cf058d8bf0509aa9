/*
 * Models a SAML 1.1 assertion that is either built from its properties or read from an element.
 * Reading fills the issuer, issue instant, conditions and statements, and the base class keeps the
 * element. GetXml, Sign and Validate then work on that kept element, so later property changes do
 * not reach them. BuildXml runs only for an assertion that was never read or signed. The static
 * Sign and Validate sign a bare element the same way, by AssertionID, with the signature appended
 * last.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>saml:Assertion (SAML 1.1): issuer, issue instant, conditions and statements; signed by its AssertionID.</summary>
    public class Assertion : SignableSamlObject
    {
        private const string IdAttribute = "AssertionID";

        /// <summary>
        /// Defaults to the construction time in UTC; the reading constructor overwrites it.
        /// </summary>
        private DateTime _issueInstant = DateTime.UtcNow;
        private string _issuer;
        private Conditions _conditions;
        /// <summary>
        /// Readonly, but Statements hands out this same list, so callers add statements to it
        /// directly.
        /// </summary>
        private readonly List<Statement> _statements = new List<Statement>();

        public Assertion()
        {
        }

        /// <summary>Reads the assertion from its element and keeps the element.</summary>
        public Assertion(XmlElement element) : base(element)
        {
            _issuer = SamlXml.GetAttribute(element, "Issuer");
            // A missing IssueInstant gives an empty string, which XmlConvert rejects with a
            // FormatException, so such an element cannot be read.
            _issueInstant = SamlXml.ParseDateTime(element.GetAttribute("IssueInstant"));
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                // If several Conditions children occur, the last one read wins.
                if (child.LocalName == "Conditions" && child.NamespaceURI == Saml1Xml.AssertionNamespace)
                {
                    _conditions = new Conditions(child);
                    continue;
                }
                // Every other child goes to Statement.Read, and those it returns null for are
                // dropped.
                Statement statement = Statement.Read(child);
                if (statement != null)
                    _statements.Add(statement);
            }
        }

        public DateTime IssueInstant
        {
            get { return _issueInstant; }
            set { _issueInstant = value; }
        }

        public string Issuer
        {
            get { return _issuer; }
            set { _issuer = value; }
        }

        public Conditions Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public List<Statement> Statements
        {
            get { return _statements; }
        }

        protected override string IdAttributeName
        {
            get { return IdAttribute; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "Assertion");
            Saml1Xml.SetHeader(element, IdAttribute, Id, _issueInstant);
            Saml1Xml.SetAttribute(element, "Issuer", _issuer);
            if (_conditions != null)
                element.AppendChild(_conditions.GetXml(document));
            foreach (Statement statement in _statements)
                element.AppendChild(statement.GetXml(document));
            return element;
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            Insert(element, signature);
        }

        /// <summary>The SAML 1.1 schema puts an assertion's ds:Signature last.</summary>
        private static void Insert(XmlElement element, XmlElement signature)
        {
            element.AppendChild(signature);
        }

        /// <summary>Signs the assertion element in place.</summary>
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            // Replaces any signature the element already has; an element without a non-empty
            // AssertionID makes XmlSignatureUtil throw a CryptographicException.
            XmlSignatureUtil.Sign(element, IdAttribute, key, cert, Insert);
        }

        /// <summary>Checks the assertion element's signature with the certificate (null: the one in KeyInfo).</summary>
        public static bool Validate(XmlElement element, X509Certificate2 cert)
        {
            return XmlSignatureUtil.Validate(element, IdAttribute, cert != null ? cert.PublicKey.Key : null);
        }
    }
}

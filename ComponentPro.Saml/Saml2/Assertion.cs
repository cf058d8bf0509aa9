/*
 * Models a SAML 2.0 saml:Assertion. It reads an assertion element into its issuer, subject,
 * conditions and authentication/attribute statements, and builds it back in that order. As a
 * SignableSamlObject it supplies the ID attribute name, the XML builder and the signature position
 * right after Issuer. The static Sign and Validate work on a raw element through XmlSignatureUtil
 * with the same settings. Statements live in one ordered list, and the typed views filter it.
 * AddAttribute writes into the first attribute statement, creating one if there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>saml:Assertion: Issuer, (ds:Signature), Subject, Conditions, then the statements.</summary>
    public class Assertion : SignableSamlObject
    {
        private readonly List<Statement> _statements = new List<Statement>();

        public Assertion()
        {
            // A new assertion gets the current UTC time as its issue instant.
            IssueInstant = DateTime.UtcNow;
        }

        /// <summary>Reads the assertion from the element and keeps it.</summary>
        public Assertion(XmlElement element) : base(element)
        {
            IssueInstant = SamlXml.ParseDateTime(element.GetAttribute("IssueInstant"));
            // Only children in the assertion namespace are visited, and unknown names are skipped.
            // A repeated Issuer, Subject or Conditions keeps the last one read.
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                switch (child.LocalName)
                {
                    case "Issuer":
                        Issuer = new Issuer(child);
                        break;
                    case "Subject":
                        Subject = new Subject(child);
                        break;
                    case "Conditions":
                        Conditions = new Conditions(child);
                        break;
                    case "AuthnStatement":
                        // Both statement kinds share one list and keep their document order.
                        _statements.Add(new AuthnStatement(child));
                        break;
                    case "AttributeStatement":
                        _statements.Add(new AttributeStatement(child));
                        break;
                }
            }
        }

        public DateTime IssueInstant { get; set; }

        public Issuer Issuer { get; set; }

        public Subject Subject { get; set; }

        public Conditions Conditions { get; set; }

        public List<Statement> Statements
        {
            get { return _statements; }
        }

        public IEnumerable<AuthnStatement> AuthenticationStatements
        {
            // A lazy filter over the live list, so enumerating after AddAttribute sees the added
            // statement.
            get { return _statements.OfType<AuthnStatement>(); }
        }

        public IEnumerable<AttributeStatement> AttributeStatements
        {
            get { return _statements.OfType<AttributeStatement>(); }
        }

        /// <summary>Adds an attribute with one value (type: an xs: type or null) to the first attribute statement.</summary>
        public void AddAttribute(string name, string type, object value)
        {
            // The first attribute statement in list order is chosen. For [AuthnStatement,
            // AttributeStatement A, AttributeStatement B], the attribute goes to A.
            AttributeStatement statement = AttributeStatements.FirstOrDefault();
            if (statement == null)
            {
                statement = new AttributeStatement();
                _statements.Add(statement);
            }
            // nameFormat is null here, so the written attribute has no NameFormat.
            statement.Attributes.Add(new Attribute(name, null, type, value));
        }

        /// <summary>Adds one attribute per name, with the value at the same position.</summary>
        public void AddAttributes(string[] names, string[] values)
        {
            // values is indexed by the positions of names, so it needs at least names.Length
            // entries; extras are ignored. A null type means no xsi:type is written.
            for (int i = 0; i < names.Length; i++)
                AddAttribute(names[i], null, values[i]);
        }

        protected override string IdAttributeName
        {
            get { return "ID"; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "Assertion");
            // Declares the saml prefix explicitly on the assertion element itself.
            element.SetAttribute("xmlns:saml", Saml2Xml.AssertionNamespace);
            element.SetAttribute("ID", Id);
            element.SetAttribute("Version", Saml2Xml.Version);
            element.SetAttribute("IssueInstant", SamlXml.ToDateTimeString(IssueInstant));
            // Issuer is appended first, so it is the node InsertSignature positions the signature
            // after.
            if (Issuer != null)
                element.AppendChild(Issuer.ToXml(document));
            if (Subject != null)
                element.AppendChild(Subject.ToXml(document));
            if (Conditions != null)
                element.AppendChild(Conditions.ToXml(document));
            foreach (Statement statement in _statements)
                element.AppendChild(statement.ToXml(document));
            return element;
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            XmlSignatureUtil.InsertAfter(element, signature, "Issuer");
        }

        /// <summary>Signs the assertion element in place.</summary>
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            // Uses the same placement as InsertSignature, so a raw-element signature and an object
            // signature land in the same place.
            XmlSignatureUtil.Sign(element, "ID", key, cert, (e, s) => XmlSignatureUtil.InsertAfter(e, s, "Issuer"));
        }

        /// <summary>Checks the assertion element's signature with the certificate (null: the one in KeyInfo).</summary>
        public static bool Validate(XmlElement element, X509Certificate2 cert)
        {
            // A null certificate passes a null key, which the summary above ties to the
            // certificate found in KeyInfo.
            return XmlSignatureUtil.Validate(element, "ID", cert != null ? cert.PublicKey.Key : null);
        }
    }
}

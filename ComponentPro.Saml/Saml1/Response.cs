/*
 * Models a SAML 1.1 response that holds a status and assertions, either built from properties or
 * read from an element that the base class keeps for GetXml, Sign and Validate. Reading turns the
 * samlp:Status child into a Status and each saml:Assertion child into an Assertion that keeps its
 * own element. An embedded assertion can therefore be validated on its own. Signing goes through
 * XmlSignatureUtil by ResponseID and puts the signature first.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>samlp:Response (SAML 1.1): status and assertions answering a request; signed by its ResponseID.</summary>
    public class Response : SignableSamlObject
    {
        private const string IdAttribute = "ResponseID";

        private DateTime _issueInstant = DateTime.UtcNow;
        private string _inResponseTo;
        private Status _status;
        private readonly List<Assertion> _assertions = new List<Assertion>();

        public Response()
        {
        }

        /// <summary>Reads the response from its element and keeps the element.</summary>
        public Response(XmlElement element) : base(element)
        {
            _issueInstant = SamlXml.ParseDateTime(element.GetAttribute("IssueInstant"));
            _inResponseTo = SamlXml.GetAttribute(element, "InResponseTo");
            // Each saml:Assertion child becomes an Assertion that keeps that child element, so its
            // own signature stays checkable. Other children, including the response's own
            // ds:Signature, are skipped, and a later Status replaces an earlier one.
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                if (child.LocalName == "Status" && child.NamespaceURI == Saml1Xml.ProtocolNamespace)
                    _status = new Status(child);
                else if (child.LocalName == "Assertion" && child.NamespaceURI == Saml1Xml.AssertionNamespace)
                    _assertions.Add(new Assertion(child));
            }
        }

        public DateTime IssueInstant
        {
            get { return _issueInstant; }
            set { _issueInstant = value; }
        }

        public string InResponseTo
        {
            get { return _inResponseTo; }
            set { _inResponseTo = value; }
        }

        public Status Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public List<Assertion> Assertions
        {
            get { return _assertions; }
        }

        protected override string IdAttributeName
        {
            get { return IdAttribute; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateProtocolElement(document, "Response");
            Saml1Xml.SetHeader(element, IdAttribute, Id, _issueInstant);
            element.SetAttribute("xmlns:" + Saml1Xml.AssertionPrefix, Saml1Xml.AssertionNamespace);
            Saml1Xml.SetAttribute(element, "InResponseTo", _inResponseTo);
            if (_status != null)
                element.AppendChild(_status.GetXml(document));
            foreach (Assertion assertion in _assertions)
                element.AppendChild(document.ImportNode(assertion.GetXml(), true));
            return element;
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            Insert(element, signature);
        }

        /// <summary>The SAML 1.1 schema puts a response's ds:Signature first.</summary>
        private static void Insert(XmlElement element, XmlElement signature)
        {
            // Prepending places the signature before Status and every assertion.
            element.PrependChild(signature);
        }

        /// <summary>Signs the response element in place.</summary>
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            // Replaces any earlier response signature but leaves signatures inside embedded
            // assertions alone, since only the element's own ds:Signature child is looked at.
            XmlSignatureUtil.Sign(element, IdAttribute, key, cert, Insert);
        }

        /// <summary>Checks the response element's signature with the certificate (null: the one in KeyInfo).</summary>
        public static bool Validate(XmlElement element, X509Certificate2 cert)
        {
            return XmlSignatureUtil.Validate(element, IdAttribute, cert != null ? cert.PublicKey.Key : null);
        }
    }
}

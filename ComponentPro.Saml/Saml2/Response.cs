/*
 * Represents a samlp:Response, read from an element or built in code, and produces its XML for
 * signing through the SignableSamlObject base. Reading picks out the Issuer, the Status and each
 * clear or encrypted assertion, in document order, into one mixed list; GetAssertions and
 * GetEncryptedAssertions filter that list by type. BuildXml writes Issuer, Status and the
 * assertions back, and the signature goes right after Issuer. Status pairs a code with an optional
 * message and is what IsSuccess checks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>samlp:Response: Issuer, (ds:Signature), Status, then assertions in the clear and encrypted.</summary>
    public class Response : SignableSamlObject
    {
        /// <summary>
        /// Set to the current UTC time for a new response or parsed from IssueInstant when read,
        /// and never changed afterwards.
        /// </summary>
        private readonly DateTime _issueInstant;
        /// <summary>
        /// Holds Assertion objects, EncryptedAssertion objects or raw assertion XmlElements; the
        /// type of each item decides how it is read back and written.
        /// </summary>
        private readonly List<object> _assertions = new List<object>();

        public Response()
        {
            _issueInstant = DateTime.UtcNow;
        }

        /// <summary>Reads the response from the element and keeps it.</summary>
        public Response(XmlElement element) : base(element)
        {
            _issueInstant = SamlXml.ParseDateTime(element.GetAttribute("IssueInstant"));
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                    continue;
                // Each child is matched by namespace and local name; a repeated Status or Issuer
                // replaces the earlier one, while each assertion is appended, so two Assertion
                // children and one EncryptedAssertion give a list of three in document order.
                if (child.NamespaceURI == Saml2Xml.ProtocolNamespace && child.LocalName == "Status")
                    Status = new Status(child);
                else if (child.NamespaceURI == Saml2Xml.AssertionNamespace && child.LocalName == "Issuer")
                    Issuer = new Issuer(child);
                else if (child.NamespaceURI == Saml2Xml.AssertionNamespace && child.LocalName == "Assertion")
                    _assertions.Add(new Assertion(child));
                else if (child.NamespaceURI == Saml2Xml.AssertionNamespace && child.LocalName == "EncryptedAssertion")
                    _assertions.Add(new EncryptedAssertion(child));
            }
        }

        public Issuer Issuer { get; set; }

        public Status Status { get; set; }

        /// <summary>The assertions: Assertion objects, assertion elements and EncryptedAssertion objects, in order.</summary>
        public List<object> Assertions
        {
            get { return _assertions; }
        }

        /// <summary>True when the top-level status code is Success.</summary>
        public bool IsSuccess()
        {
            // Compares only the Code read from StatusCode with the Success URI; a missing Status
            // counts as not successful.
            return Status != null && Status.Code == Status.Success;
        }

        /// <summary>The assertions in the clear.</summary>
        public List<Assertion> GetAssertions()
        {
            List<Assertion> assertions = new List<Assertion>();
            foreach (object item in _assertions)
            {
                // Raw XmlElements are wrapped in new Assertion objects on each call, so repeated
                // calls return distinct objects for them; EncryptedAssertion items are skipped.
                if (item is Assertion)
                    assertions.Add((Assertion)item);
                else if (item is XmlElement)
                    assertions.Add(new Assertion((XmlElement)item));
            }
            return assertions;
        }

        public List<EncryptedAssertion> GetEncryptedAssertions()
        {
            List<EncryptedAssertion> assertions = new List<EncryptedAssertion>();
            foreach (object item in _assertions)
            {
                if (item is EncryptedAssertion)
                    assertions.Add((EncryptedAssertion)item);
            }
            return assertions;
        }

        protected override string IdAttributeName
        {
            get { return "ID"; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateProtocolElement(document, "Response");
            // Explicit xmlns attributes put both namespace declarations on the Response element
            // itself.
            element.SetAttribute("xmlns:samlp", Saml2Xml.ProtocolNamespace);
            element.SetAttribute("xmlns:saml", Saml2Xml.AssertionNamespace);
            element.SetAttribute("ID", Id);
            element.SetAttribute("Version", Saml2Xml.Version);
            element.SetAttribute("IssueInstant", SamlXml.ToDateTimeString(_issueInstant));
            // Issuer precedes Status and the assertions, and InsertSignature places ds:Signature
            // right after Issuer, giving the order the schema requires.
            if (Issuer != null)
                element.AppendChild(Issuer.ToXml(document));
            if (Status != null)
                element.AppendChild(Status.ToXml(document));
            foreach (object item in _assertions)
            {
                XmlElement xml;
                // Items must be Assertion, EncryptedAssertion or XmlElement; anything else fails
                // the cast below with InvalidCastException.
                if (item is Assertion)
                    xml = ((Assertion)item).GetXml();
                else if (item is EncryptedAssertion)
                    xml = ((EncryptedAssertion)item).GetXml();
                else
                    xml = (XmlElement)item;
                // ImportNode copies each assertion into this document, so the source XML is left
                // in place.
                element.AppendChild(document.ImportNode(xml, true));
            }
            return element;
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            XmlSignatureUtil.InsertAfter(element, signature, "Issuer");
        }
    }

    /// <summary>samlp:Status: a status code and an optional message.</summary>
    public class Status
    {
        /// <summary>
        /// Matched exactly by IsSuccess against the Code read from or given to a Status.
        /// </summary>
        internal const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";

        private readonly string _message;

        public Status(string code, string message)
        {
            Code = code;
            _message = message;
        }

        /// <summary>
        /// A StatusCode sets Code from its Value attribute, the last one winning when several
        /// appear; without one Code stays null.
        /// </summary>
        internal Status(XmlElement element)
        {
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.ProtocolNamespace))
            {
                if (child.LocalName == "StatusCode")
                    Code = child.GetAttribute("Value");
                else if (child.LocalName == "StatusMessage")
                    _message = child.InnerText;
            }
        }

        internal string Code { get; private set; }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateProtocolElement(document, "Status");
            XmlElement code = Saml2Xml.CreateProtocolElement(document, "StatusCode");
            code.SetAttribute("Value", Code);
            element.AppendChild(code);
            // StatusCode is always written, StatusMessage only when a message was given.
            if (_message != null)
            {
                XmlElement message = Saml2Xml.CreateProtocolElement(document, "StatusMessage");
                message.AppendChild(document.CreateTextNode(_message));
                element.AppendChild(message);
            }
            return element;
        }
    }
}

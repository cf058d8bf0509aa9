/*
 * Models a SAML 1.1 request as a list of queries, either built from properties or read from an
 * element that the base class then keeps for GetXml, Sign and Validate. Reading passes each child
 * to RequestQuery.Read and keeps the non-null results. Signing, in the instance or the static
 * form, goes through XmlSignatureUtil by RequestID and puts the signature after any leading
 * RespondWith elements.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>samlp:Request (SAML 1.1): a query or references to assertions; signed by its RequestID.</summary>
    public class Request : SignableSamlObject
    {
        private const string IdAttribute = "RequestID";

        private DateTime _issueInstant = DateTime.UtcNow;
        private readonly List<RequestQuery> _queries = new List<RequestQuery>();

        public Request()
        {
        }

        /// <summary>Reads the request from its element and keeps the element.</summary>
        public Request(XmlElement element) : base(element)
        {
            _issueInstant = SamlXml.ParseDateTime(element.GetAttribute("IssueInstant"));
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                RequestQuery query = RequestQuery.Read(child);
                // RespondWith, ds:Signature and other children that name no query come back null
                // and are not kept, so they never appear in Queries.
                if (query != null)
                    _queries.Add(query);
            }
        }

        public DateTime IssueInstant
        {
            get { return _issueInstant; }
            set { _issueInstant = value; }
        }

        public List<RequestQuery> Queries
        {
            get { return _queries; }
        }

        protected override string IdAttributeName
        {
            get { return IdAttribute; }
        }

        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateProtocolElement(document, "Request");
            Saml1Xml.SetHeader(element, IdAttribute, Id, _issueInstant);
            element.SetAttribute("xmlns:" + Saml1Xml.AssertionPrefix, Saml1Xml.AssertionNamespace);
            foreach (RequestQuery query in _queries)
                element.AppendChild(query.GetXml(document));
            return element;
        }

        protected override void InsertSignature(XmlElement element, XmlElement signature)
        {
            Insert(element, signature);
        }

        /// <summary>The SAML 1.1 schema puts a request's ds:Signature after its samlp:RespondWith elements, before the query.</summary>
        private static void Insert(XmlElement element, XmlElement signature)
        {
            // Stays null when the first child element is not samlp:RespondWith, and
            // XmlNode.InsertAfter with a null reference node inserts at the start. Example:
            // children RespondWith, RespondWith, AttributeQuery put the signature between the
            // second RespondWith and the AttributeQuery. A built request has no RespondWith, so
            // its signature comes first.
            XmlElement after = null;
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                // Stops at the first other element, so only the leading run of RespondWith
                // elements counts.
                if (child.LocalName != "RespondWith" || child.NamespaceURI != Saml1Xml.ProtocolNamespace)
                    break;
                after = child;
            }
            element.InsertAfter(signature, after);
        }

        /// <summary>Signs the request element in place.</summary>
        public static void Sign(XmlElement element, AsymmetricAlgorithm key, X509Certificate2 cert)
        {
            // Replaces any earlier signature in place; a missing RequestID throws.
            XmlSignatureUtil.Sign(element, IdAttribute, key, cert, Insert);
        }

        /// <summary>Checks the request element's signature with the certificate (null: the one in KeyInfo).</summary>
        public static bool Validate(XmlElement element, X509Certificate2 cert)
        {
            return XmlSignatureUtil.Validate(element, IdAttribute, cert != null ? cert.PublicKey.Key : null);
        }
    }
}

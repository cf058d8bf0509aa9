/*
 * Defines what a SAML 1.1 request can ask for and maps a request's child elements to these types
 * and back again. Read dispatches on namespace and local name. Each type's GetXml writes an
 * element with the namespace and name that Read accepts, so a query survives a round trip. Subject
 * queries share a base that reads an optional saml:Subject and writes it as the first child of
 * their element; the two reference types carry only their element's text.
 */
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>What a samlp:Request asks for: a query, an assertion ID reference or an assertion artifact.</summary>
    public abstract class RequestQuery
    {
        internal abstract XmlElement GetXml(XmlDocument document);

        /// <summary>The query an element holds, or null for an element that is none.</summary>
        internal static RequestQuery Read(XmlElement element)
        {
            // In the assertion namespace only AssertionIDReference counts, and its whole text
            // becomes the reference.
            if (element.NamespaceURI == Saml1Xml.AssertionNamespace)
                return element.LocalName == "AssertionIDReference" ? new AssertionIdReference(element.InnerText) : null;
            // Elements in any other namespace, such as ds:Signature, give null.
            if (element.NamespaceURI != Saml1Xml.ProtocolNamespace)
                return null;
            switch (element.LocalName)
            {
                case "AuthenticationQuery":
                    return new AuthenticationQuery(element);
                case "AttributeQuery":
                    return new AttributeQuery(element);
                case "AuthorizationDecisionQuery":
                    return new AuthorizationDecisionQuery(element);
                case "AssertionArtifact":
                    return new AssertionArtifact(element.InnerText);
            }
            // Protocol elements other than these four, such as samlp:RespondWith, also give null.
            return null;
        }
    }

    /// <summary>A query about a subject (samlp:SubjectQuery).</summary>
    public abstract class SubjectQuery : RequestQuery
    {
        private Subject _subject;

        protected SubjectQuery()
        {
        }

        internal SubjectQuery(XmlElement element)
        {
            XmlElement subject = Saml1Xml.GetAssertionChild(element, "Subject");
            // Without a Subject child the query keeps a null subject and writes none back.
            if (subject != null)
                _subject = new Subject(subject);
        }

        public Subject Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>The query's element with its saml:Subject.</summary>
        internal XmlElement CreateElement(XmlDocument document, string localName)
        {
            // Subclasses call this first and only add attributes afterwards, so a set subject is
            // always the element's first child.
            XmlElement element = Saml1Xml.CreateProtocolElement(document, localName);
            if (_subject != null)
                element.AppendChild(_subject.GetXml(document));
            return element;
        }
    }

    /// <summary>samlp:AuthenticationQuery: how was the subject authenticated.</summary>
    public class AuthenticationQuery : SubjectQuery
    {
        private string _authenticationMethod;

        public AuthenticationQuery()
        {
        }

        internal AuthenticationQuery(XmlElement element) : base(element)
        {
            // Null when the attribute is absent, because SamlXml.GetAttribute returns null rather
            // than an empty string.
            _authenticationMethod = SamlXml.GetAttribute(element, "AuthenticationMethod");
        }

        public string AuthenticationMethod
        {
            get { return _authenticationMethod; }
            set { _authenticationMethod = value; }
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = CreateElement(document, "AuthenticationQuery");
            Saml1Xml.SetAttribute(element, "AuthenticationMethod", _authenticationMethod);
            return element;
        }
    }

    /// <summary>samlp:AttributeQuery: the attributes of the subject.</summary>
    public class AttributeQuery : SubjectQuery
    {
        public AttributeQuery()
        {
        }

        /// <summary>
        /// Nothing beyond the subject is read from the element, and GetXml writes only the subject
        /// back.
        /// </summary>
        internal AttributeQuery(XmlElement element) : base(element)
        {
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            return CreateElement(document, "AttributeQuery");
        }
    }

    /// <summary>samlp:AuthorizationDecisionQuery: may the subject act.</summary>
    public class AuthorizationDecisionQuery : SubjectQuery
    {
        public AuthorizationDecisionQuery()
        {
        }

        /// <summary>
        /// As with AttributeQuery, only the subject is read and written.
        /// </summary>
        internal AuthorizationDecisionQuery(XmlElement element) : base(element)
        {
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            return CreateElement(document, "AuthorizationDecisionQuery");
        }
    }

    /// <summary>saml:AssertionIDReference: asks for the assertion of that ID.</summary>
    public class AssertionIdReference : RequestQuery
    {
        private readonly string _reference;

        public AssertionIdReference(string reference)
        {
            _reference = reference;
        }

        public string Reference
        {
            get { return _reference; }
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            // Written in the assertion namespace, the only namespace where Read looks for this
            // element.
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "AssertionIDReference");
            // Stored as the element's text, which matches how Read takes it back through
            // InnerText.
            element.InnerText = _reference;
            return element;
        }
    }

    /// <summary>samlp:AssertionArtifact: asks for the assertion an artifact stands for.</summary>
    public class AssertionArtifact : RequestQuery
    {
        private readonly string _artifact;

        public AssertionArtifact(string artifact)
        {
            _artifact = artifact;
        }

        public string Artifact
        {
            get { return _artifact; }
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            // Unlike AssertionIDReference, this element is in the protocol namespace, matching its
            // case in Read.
            XmlElement element = Saml1Xml.CreateProtocolElement(document, "AssertionArtifact");
            element.InnerText = _artifact;
            return element;
        }
    }
}

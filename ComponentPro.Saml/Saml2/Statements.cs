/*
 * Models saml:AuthnStatement with its nested AuthnContext and class reference. Each type reads
 * itself from an element through an internal constructor and writes itself back through ToXml into
 * a document the caller supplies. AuthnStatement.ToXml nests the context's output, and parsing
 * mirrors that nesting by walking assertion-namespace children with Saml2Xml.Elements.
 */
using System;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>A statement of an assertion.</summary>
    public abstract class Statement
    {
        /// <summary>
        /// Implementations create the element in the given document but do not append it; the
        /// caller decides where it goes.
        /// </summary>
        internal abstract XmlElement ToXml(XmlDocument document);
    }

    /// <summary>saml:AuthnStatement: the subject was authenticated at AuthnInstant, in the AuthnContext.</summary>
    public class AuthnStatement : Statement
    {
        private readonly DateTime _authnInstant;

        public AuthnStatement()
        {
            // The default instant is the moment of construction in UTC, not the moment ToXml runs.
            _authnInstant = DateTime.UtcNow;
        }

        internal AuthnStatement(XmlElement element)
        {
            _authnInstant = SamlXml.ParseDateTime(element.GetAttribute("AuthnInstant"));
            // Only assertion-namespace children named AuthnContext are read; if there are several,
            // each assignment replaces the last, so the last one wins.
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                if (child.LocalName == "AuthnContext")
                    AuthnContext = new AuthnContext(child);
            }
        }

        /// <summary>
        /// When null, ToXml writes the statement with no AuthnContext child.
        /// </summary>
        public AuthnContext AuthnContext { get; set; }

        internal override XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "AuthnStatement");
            // Written with SamlXml.ToDateTimeString, the counterpart of the ParseDateTime used
            // when reading.
            element.SetAttribute("AuthnInstant", SamlXml.ToDateTimeString(_authnInstant));
            if (AuthnContext != null)
                element.AppendChild(AuthnContext.ToXml(document));
            return element;
        }
    }

    /// <summary>saml:AuthnContext.</summary>
    public class AuthnContext
    {
        public AuthnContext()
        {
        }

        internal AuthnContext(XmlElement element)
        {
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                // The URI is the element's whole InnerText, taken untrimmed; a repeated
                // AuthnContextClassRef replaces the earlier one.
                if (child.LocalName == "AuthnContextClassRef")
                    AuthnContextClassRef = new AuthnContextClassRef(child.InnerText);
            }
        }

        public AuthnContextClassRef AuthnContextClassRef { get; set; }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "AuthnContext");
            if (AuthnContextClassRef != null)
            {
                XmlElement classRef = Saml2Xml.CreateElement(document, "AuthnContextClassRef");
                // A text node is escaped on output, so markup characters in the URI cannot break
                // the element.
                classRef.AppendChild(document.CreateTextNode(AuthnContextClassRef.Uri));
                element.AppendChild(classRef);
            }
            return element;
        }
    }

    /// <summary>saml:AuthnContextClassRef: the URI of the authentication context class.</summary>
    public class AuthnContextClassRef
    {
        public AuthnContextClassRef(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; set; }
    }
}

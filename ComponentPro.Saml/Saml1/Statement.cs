/*
 * Models SAML 1.1 statements: it reads saml:AuthenticationStatement and saml:AttributeStatement
 * elements into objects and writes them back as XML in the assertion namespace. Statement.Read
 * picks a reading constructor by namespace and local name. Each of those constructors finds its
 * Subject and Attribute children through the Saml1Xml helpers and passes them on to the Subject
 * and Attribute types. GetXml runs the other way: each type creates its element in the document it
 * is given and appends its children's GetXml output, so every node belongs to that document.
 * Because GetXml is internal abstract, only types in this assembly can derive from Statement.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>A statement an assertion makes.</summary>
    public abstract class Statement
    {
        /// <summary>
        /// The element must be created in the given document, so the caller can append it without
        /// importing it.
        /// </summary>
        internal abstract XmlElement GetXml(XmlDocument document);

        /// <summary>The statement an element holds, or null for a kind this library does not read.</summary>
        internal static Statement Read(XmlElement element)
        {
            // Namespace is checked first, so an element with the same name in any other namespace
            // returns null instead of being read as SAML 1.1.
            if (element.NamespaceURI != Saml1Xml.AssertionNamespace)
                return null;
            // The comparison is ordinal and case-sensitive, so "attributeStatement" falls through
            // to null.
            switch (element.LocalName)
            {
                case "AuthenticationStatement":
                    return new AuthenticationStatement(element);
                case "AttributeStatement":
                    return new AttributeStatement(element);
            }
            // Unknown kinds yield null rather than an exception.
            return null;
        }
    }

    /// <summary>saml:AuthenticationStatement: the subject was authenticated by a method at an instant.</summary>
    public class AuthenticationStatement : Statement
    {
        private readonly string _authenticationMethod;
        private readonly DateTime _authenticationInstant;
        private Subject _subject;

        public AuthenticationStatement(string authenticationMethod)
        {
            _authenticationMethod = authenticationMethod;
            // The instant is the current UTC time, and the field is readonly, so it cannot be set
            // after construction.
            _authenticationInstant = DateTime.UtcNow;
        }

        internal AuthenticationStatement(XmlElement element)
        {
            _authenticationMethod = element.GetAttribute("AuthenticationMethod");
            // GetAttribute returns an empty string when the attribute is absent, and that string
            // is what reaches ParseDateTime.
            _authenticationInstant = SamlXml.ParseDateTime(element.GetAttribute("AuthenticationInstant"));
            // Only the first Subject child in the assertion namespace is read. If there is none,
            // Subject stays null.
            XmlElement subject = Saml1Xml.GetAssertionChild(element, "Subject");
            if (subject != null)
                _subject = new Subject(subject);
        }

        public Subject Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "AuthenticationStatement");
            element.SetAttribute("AuthenticationMethod", _authenticationMethod);
            // Written with ToDateTimeString, the counterpart of the ParseDateTime used when
            // reading.
            element.SetAttribute("AuthenticationInstant", SamlXml.ToDateTimeString(_authenticationInstant));
            // Subject is optional; without one, the element carries only its two attributes.
            if (_subject != null)
                element.AppendChild(_subject.GetXml(document));
            return element;
        }
    }

    /// <summary>saml:AttributeStatement: attributes of the subject.</summary>
    public class AttributeStatement : Statement
    {
        private Subject _subject;
        /// <summary>
        /// Created inline and readonly, so Attributes is never null. Callers add items through the
        /// exposed list.
        /// </summary>
        private readonly List<Attribute> _attributes = new List<Attribute>();

        public AttributeStatement()
        {
        }

        internal AttributeStatement(XmlElement element)
        {
            // Children in other namespaces are skipped. If several Subject children appear, the
            // last one wins, whereas AuthenticationStatement keeps the first.
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                if (child.NamespaceURI != Saml1Xml.AssertionNamespace)
                    continue;
                if (child.LocalName == "Subject")
                    _subject = new Subject(child);
                else if (child.LocalName == "Attribute")
                    _attributes.Add(new Attribute(child));
            }
        }

        public Subject Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so additions show up in the next GetXml.
        /// </summary>
        public List<Attribute> Attributes
        {
            get { return _attributes; }
        }

        internal override XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "AttributeStatement");
            // Subject is always written before the attributes, whatever order the source element
            // had.
            if (_subject != null)
                element.AppendChild(_subject.GetXml(document));
            foreach (Attribute attribute in _attributes)
                element.AppendChild(attribute.GetXml(document));
            return element;
        }
    }

    /// <summary>saml:Attribute: a named attribute (AttributeName in AttributeNamespace) and its text values.</summary>
    public class Attribute
    {
        private readonly string _name;
        private readonly string _namespace;
        private readonly List<string> _attributeValues = new List<string>();

        public Attribute(string name, string attributeNamespace, string value)
        {
            _name = name;
            _namespace = attributeNamespace;
            _attributeValues.Add(value);
        }

        /// <summary>
        /// Only AttributeValue children in the assertion namespace count, and InnerText flattens
        /// any nested markup into plain text.
        /// </summary>
        internal Attribute(XmlElement element)
        {
            _name = element.GetAttribute("AttributeName");
            _namespace = element.GetAttribute("AttributeNamespace");
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                if (child.LocalName == "AttributeValue" && child.NamespaceURI == Saml1Xml.AssertionNamespace)
                    _attributeValues.Add(child.InnerText);
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public List<string> AttributeValues
        {
            get { return _attributeValues; }
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "Attribute");
            element.SetAttribute("AttributeName", _name);
            element.SetAttribute("AttributeNamespace", _namespace);
            // Each value becomes its own saml:AttributeValue. Assigning InnerText escapes markup,
            // so a value of "<b>" is written as text.
            foreach (string value in _attributeValues)
            {
                XmlElement valueElement = Saml1Xml.CreateAssertionElement(document, "AttributeValue");
                valueElement.InnerText = value;
                element.AppendChild(valueElement);
            }
            return element;
        }
    }
}

/*
 * Models a SAML 1.1 saml:Subject with its optional NameIdentifier and SubjectConfirmation, read
 * from XML and rebuilt in a caller's document. The element constructor hands the first matching
 * child of each kind to the NameIdentifier and SubjectConfirmation constructors. GetXml appends
 * their output in that fixed order. A missing child stays null and is left out on output.
 */
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>saml:Subject: the principal a statement or query is about.</summary>
    public class Subject
    {
        /// <summary>
        /// Null when the source element had no NameIdentifier child.
        /// </summary>
        private NameIdentifier _nameIdentifier;
        private SubjectConfirmation _subjectConfirmation;

        public Subject(NameIdentifier nameIdentifier, SubjectConfirmation subjectConfirmation)
        {
            _nameIdentifier = nameIdentifier;
            _subjectConfirmation = subjectConfirmation;
        }

        /// <summary>
        /// Each lookup takes the first direct child in the assertion namespace; other children are
        /// ignored.
        /// </summary>
        internal Subject(XmlElement element)
        {
            XmlElement child = Saml1Xml.GetAssertionChild(element, "NameIdentifier");
            if (child != null)
                _nameIdentifier = new NameIdentifier(child);
            child = Saml1Xml.GetAssertionChild(element, "SubjectConfirmation");
            if (child != null)
                _subjectConfirmation = new SubjectConfirmation(child);
        }

        public NameIdentifier NameIdentifier
        {
            get { return _nameIdentifier; }
            set { _nameIdentifier = value; }
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "Subject");
            // NameIdentifier is always appended before SubjectConfirmation, whatever order the
            // source used.
            if (_nameIdentifier != null)
                element.AppendChild(_nameIdentifier.GetXml(document));
            if (_subjectConfirmation != null)
                element.AppendChild(_subjectConfirmation.GetXml(document));
            return element;
        }

        /// <summary>The subject as printed: its name identifier's value.</summary>
        public override string ToString()
        {
            // Without a name identifier this falls back to the type name,
            // "ComponentPro.Saml1.Subject".
            return _nameIdentifier != null ? _nameIdentifier.Value : base.ToString();
        }
    }

    /// <summary>saml:NameIdentifier: a name in a format, qualified by a name space.</summary>
    public class NameIdentifier
    {
        private readonly string _nameQualifier;
        private readonly string _format;
        private string _value;

        public NameIdentifier(string nameQualifier, string format, string value)
        {
            _nameQualifier = nameQualifier;
            _format = format;
            _value = value;
        }

        internal NameIdentifier(XmlElement element)
        {
            _nameQualifier = SamlXml.GetAttribute(element, "NameQualifier");
            _format = SamlXml.GetAttribute(element, "Format");
            // InnerText flattens any nested markup into its text.
            _value = element.InnerText;
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "NameIdentifier");
            // Saml1Xml.SetAttribute skips null, so a missing qualifier or format is left out
            // rather than written empty.
            Saml1Xml.SetAttribute(element, "NameQualifier", _nameQualifier);
            Saml1Xml.SetAttribute(element, "Format", _format);
            // Assigning InnerText replaces any children with a single escaped text node.
            element.InnerText = _value;
            return element;
        }
    }

    /// <summary>saml:SubjectConfirmation with one saml:ConfirmationMethod.</summary>
    public class SubjectConfirmation
    {
        private readonly string _confirmationMethod;

        public SubjectConfirmation(string confirmationMethod)
        {
            _confirmationMethod = confirmationMethod;
        }

        internal SubjectConfirmation(XmlElement element)
        {
            // Only the first ConfirmationMethod is kept, so a confirmation listing several methods
            // loses the rest.
            XmlElement method = Saml1Xml.GetAssertionChild(element, "ConfirmationMethod");
            if (method != null)
                _confirmationMethod = method.InnerText;
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "SubjectConfirmation");
            // Always writes exactly one ConfirmationMethod element.
            XmlElement method = Saml1Xml.CreateAssertionElement(document, "ConfirmationMethod");
            method.InnerText = _confirmationMethod;
            element.AppendChild(method);
            return element;
        }
    }
}

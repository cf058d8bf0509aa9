/*
 * Maps an md:ContactPerson element to and from an object: the internal constructor reads the
 * contactType attribute and the md: children, and GetXml writes them back into a given document
 * through MetadataUtil. The email list is owned by the object and exposed live, so callers add
 * addresses through EmailAddresses before GetXml runs.
 */
using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>md:ContactPerson: its contactType, names and email addresses.</summary>
    public class ContactPerson
    {
        private readonly IList<string> _emailAddresses = new List<string>();

        public ContactPerson()
        {
        }

        internal ContactPerson(XmlElement element)
        {
            Type = element.GetAttribute("contactType");
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                // Skips text, comments and elements from other namespaces, so only md: children
                // are read; an unknown md: child falls through all three checks below and is
                // ignored.
                if (child == null || child.NamespaceURI != MetadataUtil.Namespace)
                    continue;
                // GivenName and SurName keep the last occurrence when repeated, while each
                // EmailAddress is appended, so two addresses give a list of two in document order.
                if (child.LocalName == "GivenName")
                    GivenName = child.InnerText;
                else if (child.LocalName == "SurName")
                    Surname = child.InnerText;
                else if (child.LocalName == "EmailAddress")
                    _emailAddresses.Add(child.InnerText);
            }
        }

        /// <summary>The contactType attribute.</summary>
        public string Type { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public IList<string> EmailAddresses
        {
            get { return _emailAddresses; }
        }

        /// <summary>GivenName, SurName, EmailAddress, in schema order.</summary>
        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "ContactPerson");
            element.SetAttribute("contactType", Type);
            // AddText skips a null text, so an unset GivenName or Surname writes no element at
            // all, and an empty address list writes no EmailAddress.
            MetadataUtil.AddText(element, "GivenName", GivenName);
            MetadataUtil.AddText(element, "SurName", Surname);
            foreach (string address in _emailAddresses)
                MetadataUtil.AddText(element, "EmailAddress", address);
            return element;
        }
    }
}

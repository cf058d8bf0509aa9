/*
 * Represents an md:EntityDescriptor, either read from an element or built in code. Reading fills
 * the entityID, cacheDuration, validUntil and contact people, while the IdP and SP role descriptor
 * lists stay empty and Organization stays null for the caller to fill. BuildXml, reached through
 * the MetadataMessage base, writes the attributes through MetadataUtil and appends children from
 * the owned lists in schema order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>The entityID of an entity.</summary>
    public class EntityIdType
    {
        public EntityIdType(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; set; }
    }

    /// <summary>md:EntityDescriptor: one entity's roles, organization and contacts.</summary>
    public class EntityDescriptor : MetadataMessage
    {
        /// <summary>
        /// The lists are created once and exposed live through get-only properties, so callers add
        /// descriptors and contacts to them directly.
        /// </summary>
        private readonly IList<IdpSsoDescriptor> _idpSsoDescriptors = new List<IdpSsoDescriptor>();
        private readonly IList<SpSsoDescriptor> _spSsoDescriptors = new List<SpSsoDescriptor>();
        private readonly IList<ContactPerson> _contactPeople = new List<ContactPerson>();

        public EntityDescriptor()
        {
        }

        /// <summary>Reads the ID, entityID, contacts, cacheDuration and validUntil, and keeps the element.</summary>
        public EntityDescriptor(XmlElement element) : base(element)
        {
            // GetAttribute returns an empty string when entityID is absent, so EntityId is never
            // null after reading.
            EntityId = new EntityIdType(element.GetAttribute("entityID"));
            CacheDuration = MetadataUtil.ReadCacheDuration(element);
            ValidUntil = MetadataUtil.ReadValidUntil(element);
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                // Only direct md:ContactPerson children are read here; role descriptors and
                // Organization in the element are not parsed.
                if (child != null && MetadataUtil.IsElement(child, "ContactPerson"))
                    _contactPeople.Add(new ContactPerson(child));
            }
        }

        public static bool IsValid(XmlElement element)
        {
            return MetadataUtil.IsElement(element, "EntityDescriptor");
        }

        public EntityIdType EntityId { get; set; }

        public Organization Organization { get; set; }

        public IList<ContactPerson> ContactPeople
        {
            get { return _contactPeople; }
        }

        public IList<IdpSsoDescriptor> IdpSsoDescriptors
        {
            get { return _idpSsoDescriptors; }
        }

        public IList<SpSsoDescriptor> SpSsoDescriptors
        {
            get { return _spSsoDescriptors; }
        }

        /// <summary>cacheDuration (xs:duration); null when absent.</summary>
        public TimeSpan? CacheDuration { get; set; }

        /// <summary>validUntil (UTC); null when absent.</summary>
        public DateTime? ValidUntil { get; set; }

        /// <summary>Role descriptors, then Organization, then ContactPerson, as the schema orders them.</summary>
        protected override XmlElement BuildXml(XmlDocument document)
        {
            XmlElement element = MetadataUtil.CreateElement(document, "EntityDescriptor");
            element.SetAttribute("entityID", EntityId != null ? EntityId.Uri : null);
            // Id comes from the base class; ID, validUntil and cacheDuration are each written only
            // when set.
            MetadataUtil.SetCommonAttributes(element, Id, ValidUntil, CacheDuration);
            // All IDPSSODescriptor elements precede all SPSSODescriptor elements whatever order
            // they were added in, then Organization, then contacts; reordering these loops would
            // break the schema sequence.
            foreach (IdpSsoDescriptor descriptor in _idpSsoDescriptors)
                element.AppendChild(descriptor.GetXml(document));
            foreach (SpSsoDescriptor descriptor in _spSsoDescriptors)
                element.AppendChild(descriptor.GetXml(document));
            if (Organization != null)
                element.AppendChild(Organization.GetXml(document));
            foreach (ContactPerson person in _contactPeople)
                element.AppendChild(person.GetXml(document));
            return element;
        }
    }
}

using System;
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>md:EntitiesDescriptor: a named group of entities, read from an element.</summary>
    public class EntitiesDescriptor : MetadataMessage
    {
        /// <summary>Reads the ID, Name, cacheDuration and validUntil, and keeps the element.</summary>
        public EntitiesDescriptor(XmlElement element) : base(element)
        {
            Name = element.GetAttribute("Name");
            CacheDuration = MetadataUtil.ReadCacheDuration(element);
            ValidUntil = MetadataUtil.ReadValidUntil(element);
        }

        public static bool IsValid(XmlElement element)
        {
            return MetadataUtil.IsElement(element, "EntitiesDescriptor");
        }

        public string Name { get; set; }

        /// <summary>cacheDuration (xs:duration); null when absent.</summary>
        public TimeSpan? CacheDuration { get; set; }

        /// <summary>validUntil (UTC); null when absent.</summary>
        public DateTime? ValidUntil { get; set; }
    }
}

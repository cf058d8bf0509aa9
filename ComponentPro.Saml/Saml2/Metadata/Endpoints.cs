/*
 * Models metadata service endpoints, each turned into an md: element through
 * MetadataUtil.CreateEndpoint. Indexed endpoints fix their element name, index and isDefault at
 * construction and leave Binding and Location settable. SingleSignOnService fixes all three of its
 * attributes and passes null index and isDefault, so neither is written.
 */
using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>An indexed endpoint (md:ArtifactResolutionService, md:AssertionConsumerService).</summary>
    public abstract class IndexedEndpoint
    {
        /// <summary>
        /// Local element name chosen by the subclass, e.g. AssertionConsumerService; index and
        /// isDefault are always written for these endpoints because they are passed as non-null
        /// values.
        /// </summary>
        private readonly string _elementName;
        private readonly int _index;
        private readonly bool _isDefault;

        protected IndexedEndpoint(string elementName, int index, bool isDefault)
        {
            _elementName = elementName;
            _index = index;
            _isDefault = isDefault;
        }

        public string Binding { get; set; }

        public string Location { get; set; }

        internal XmlElement GetXml(XmlDocument document)
        {
            // A null response location is passed, so indexed endpoints never carry
            // ResponseLocation; index 1 with isDefault true writes index="1" isDefault="true".
            return MetadataUtil.CreateEndpoint(document, _elementName, Binding, Location, null, _index, _isDefault);
        }
    }

    public class ArtifactResolutionService : IndexedEndpoint
    {
        public ArtifactResolutionService(int index, bool isDefault) : base("ArtifactResolutionService", index, isDefault)
        {
        }
    }

    public class AssertionConsumerService : IndexedEndpoint
    {
        public AssertionConsumerService(int index, bool isDefault) : base("AssertionConsumerService", index, isDefault)
        {
        }
    }

    /// <summary>md:SingleSignOnService, an endpoint; a null response location is left out.</summary>
    public class SingleSignOnService
    {
        private readonly string _binding;
        private readonly string _location;
        private readonly string _responseLocation;

        public SingleSignOnService(string binding, string location, string responseLocation)
        {
            _binding = binding;
            _location = location;
            _responseLocation = responseLocation;
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            // Null index and isDefault keep both attributes off; ResponseLocation is written only
            // when the response location is not null.
            return MetadataUtil.CreateEndpoint(document, "SingleSignOnService", _binding, _location, _responseLocation, null, null);
        }
    }
}

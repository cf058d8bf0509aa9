using System.Xml;

namespace ComponentPro.Saml2.Metadata
{
    /// <summary>md:ArtifactResolutionService, an indexed endpoint.</summary>
    public class ArtifactResolutionService
    {
        private readonly int _index;
        private readonly bool _isDefault;

        public ArtifactResolutionService(int index, bool isDefault)
        {
            _index = index;
            _isDefault = isDefault;
        }

        public string Binding { get; set; }

        public string Location { get; set; }

        internal XmlElement GetXml(XmlDocument document)
        {
            return MetadataUtil.CreateEndpoint(document, "ArtifactResolutionService", Binding, Location, null, _index, _isDefault);
        }
    }

    /// <summary>md:AssertionConsumerService, an indexed endpoint.</summary>
    public class AssertionConsumerService
    {
        private readonly int _index;
        private readonly bool _isDefault;

        public AssertionConsumerService(int index, bool isDefault)
        {
            _index = index;
            _isDefault = isDefault;
        }

        public string Binding { get; set; }

        public string Location { get; set; }

        internal XmlElement GetXml(XmlDocument document)
        {
            return MetadataUtil.CreateEndpoint(document, "AssertionConsumerService", Binding, Location, null, _index, _isDefault);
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
            return MetadataUtil.CreateEndpoint(document, "SingleSignOnService", _binding, _location, _responseLocation, null, null);
        }
    }
}

using System;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml1
{
    /// <summary>saml:Conditions: the time window (NotBefore .. NotOnOrAfter) in which an assertion holds.</summary>
    public class Conditions
    {
        private readonly DateTime? _notBefore;
        private readonly DateTime? _notOnOrAfter;

        /// <summary>A window from now to now plus the span.</summary>
        public Conditions(TimeSpan span)
        {
            DateTime now = DateTime.UtcNow;
            _notBefore = now;
            _notOnOrAfter = now + span;
        }

        internal Conditions(XmlElement element)
        {
            string value = SamlXml.GetAttribute(element, "NotBefore");
            if (value != null)
                _notBefore = SamlXml.ParseDateTime(value);
            value = SamlXml.GetAttribute(element, "NotOnOrAfter");
            if (value != null)
                _notOnOrAfter = SamlXml.ParseDateTime(value);
        }

        /// <summary>True when the current time lies in the window; a missing bound is open.</summary>
        public bool IsWithin()
        {
            return SamlXml.IsNowWithin(_notBefore, _notOnOrAfter);
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateAssertionElement(document, "Conditions");
            if (_notBefore != null)
                element.SetAttribute("NotBefore", SamlXml.ToDateTimeString(_notBefore.Value));
            if (_notOnOrAfter != null)
                element.SetAttribute("NotOnOrAfter", SamlXml.ToDateTimeString(_notOnOrAfter.Value));
            return element;
        }
    }
}

/*
 * Models the SAML 2.0 saml:Conditions time window: built from a span, from two instants or from an
 * element, checked against now and written back. Both bounds are nullable. A bound missing on read
 * stays null, counts as holding in IsWithinTimePeriod and is left out by ToXml.
 */
using System;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>saml:Conditions: the window [NotBefore, NotOnOrAfter) in which the assertion holds.</summary>
    public class Conditions
    {
        private readonly DateTime? _notBefore;
        private readonly DateTime? _notOnOrAfter;

        /// <summary>From now until now plus the span.</summary>
        public Conditions(TimeSpan span)
        {
            DateTime now = DateTime.UtcNow;
            _notBefore = now;
            // Both bounds come from one clock read. A 5-minute span at 12:00:00 gives [12:00:00,
            // 12:05:00).
            _notOnOrAfter = now + span;
        }

        public Conditions(DateTime notBefore, DateTime notOnOrAfter)
        {
            // The given instants are normalized through SamlXml.ToUtc before being stored.
            _notBefore = SamlXml.ToUtc(notBefore);
            _notOnOrAfter = SamlXml.ToUtc(notOnOrAfter);
        }

        internal Conditions(XmlElement element)
        {
            // HasAttribute keeps an absent bound null instead of parsing an empty string.
            if (element.HasAttribute("NotBefore"))
                _notBefore = SamlXml.ParseDateTime(element.GetAttribute("NotBefore"));
            if (element.HasAttribute("NotOnOrAfter"))
                _notOnOrAfter = SamlXml.ParseDateTime(element.GetAttribute("NotOnOrAfter"));
        }

        /// <summary>True when now is at or after NotBefore and before NotOnOrAfter (a missing bound holds).</summary>
        public bool IsWithinTimePeriod()
        {
            return SamlXml.IsNowWithin(_notBefore, _notOnOrAfter);
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "Conditions");
            if (_notBefore != null)
                element.SetAttribute("NotBefore", SamlXml.ToDateTimeString(_notBefore.Value));
            if (_notOnOrAfter != null)
                element.SetAttribute("NotOnOrAfter", SamlXml.ToDateTimeString(_notOnOrAfter.Value));
            return element;
        }
    }
}

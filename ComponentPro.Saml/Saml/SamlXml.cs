using System;
using System.Globalization;
using System.Xml;

namespace ComponentPro.Saml
{
    /// <summary>Small XML and time helpers shared by the SAML 1.1, SAML 2.0 and metadata types.</summary>
    internal static class SamlXml
    {
        /// <summary>The attribute's value, or null when the element lacks it.</summary>
        public static string GetAttribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        /// <summary>A time as UTC; an unspecified kind is taken as UTC already.</summary>
        public static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
        }

        /// <summary>A UTC xs:dateTime, to whole seconds.</summary>
        public static string ToDateTimeString(DateTime time)
        {
            return ToUtc(time).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>True when now is at or after notBefore and before notOnOrAfter; a missing bound is open.</summary>
        public static bool IsNowWithin(DateTime? notBefore, DateTime? notOnOrAfter)
        {
            DateTime now = DateTime.UtcNow;
            return (notBefore == null || now >= notBefore.Value) && (notOnOrAfter == null || now < notOnOrAfter.Value);
        }

        public static DateTime ParseDateTime(string value)
        {
            return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
        }
    }
}

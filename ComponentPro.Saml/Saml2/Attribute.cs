using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ComponentPro.Saml;

namespace ComponentPro.Saml2
{
    /// <summary>saml:Attribute: a name with its values.</summary>
    public class Attribute
    {
        private readonly string _nameFormat;
        private readonly List<AttributeValue> _values = new List<AttributeValue>();

        public Attribute(string name, string nameFormat, string type)
        {
            Name = name;
            _nameFormat = nameFormat;
        }

        /// <summary>An attribute with one value, written with the type (an xs: type, or null) as its xsi:type.</summary>
        public Attribute(string name, string nameFormat, string type, object value) : this(name, nameFormat, type)
        {
            _values.Add(new AttributeValue(type, value));
        }

        /// <summary>Reads the attribute; its values go through the parser registered for it, else stay text.</summary>
        internal Attribute(XmlElement element)
        {
            Name = element.GetAttribute("Name");
            _nameFormat = SamlXml.GetAttribute(element, "NameFormat");
            IAttributeValueParser parser = AttributeValueParserFactory.GetAttributeValueParser(_nameFormat, Name);
            foreach (XmlElement child in Saml2Xml.Elements(element, Saml2Xml.AssertionNamespace))
            {
                if (child.LocalName != "AttributeValue")
                    continue;
                string type = child.HasAttribute("type", Saml2Xml.XsiNamespace) ? child.GetAttribute("type", Saml2Xml.XsiNamespace) : null;
                object value = parser != null ? parser.Parse(child) : child.InnerText;
                _values.Add(value is XmlElement ? new AttributeValue((XmlElement)value) : new AttributeValue(type, value));
            }
        }

        public string Name { get; set; }

        public List<AttributeValue> Values
        {
            get { return _values; }
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "Attribute");
            element.SetAttribute("Name", Name);
            Saml2Xml.SetOptional(element, "NameFormat", _nameFormat);
            foreach (AttributeValue value in _values)
                element.AppendChild(value.ToXml(document));
            return element;
        }
    }

    /// <summary>saml:AttributeValue: text (with an optional xsi:type) or an XML element.</summary>
    public class AttributeValue
    {
        private readonly string _type;
        private readonly string _text;
        private readonly XmlElement _element;

        public AttributeValue(XmlElement element)
        {
            _element = element;
        }

        internal AttributeValue(string type, object value)
        {
            _type = type;
            _text = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = Saml2Xml.CreateElement(document, "AttributeValue");
            if (_type != null)
            {
                element.SetAttribute("xmlns:xs", Saml2Xml.XsNamespace);
                element.SetAttribute("xmlns:xsi", Saml2Xml.XsiNamespace);
                element.SetAttribute("type", Saml2Xml.XsiNamespace, _type);
            }
            if (_element != null)
                element.AppendChild(document.ImportNode(_element, true));
            else
                element.AppendChild(document.CreateTextNode(_text));
            return element;
        }

        /// <summary>The value's text: the text itself, or the element's XML.</summary>
        public override string ToString()
        {
            return _element != null ? _element.OuterXml : _text;
        }
    }

    /// <summary>The XML Schema simple types attribute values are declared with.</summary>
    public static class XmlSimpleType
    {
        /// <summary>The type's name with the xs: prefix that attribute values declare, e.g. "xs:integer".</summary>
        public static string ToQualifiedSimpleType(string simpleType)
        {
            return "xs:" + simpleType;
        }
    }
}

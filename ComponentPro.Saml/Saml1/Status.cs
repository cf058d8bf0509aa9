/*
 * Holds a SAML 1.1 status code and maps it to and from samlp:Status/samlp:StatusCode. Reading
 * strips the prefix only when it resolves to the protocol namespace. Writing adds the samlp prefix
 * to a code with no colon, so "Success" round-trips as "samlp:Success".
 */
using System.Xml;

namespace ComponentPro.Saml1
{
    /// <summary>samlp:Status with its samlp:StatusCode (a QName in the protocol namespace, e.g. samlp:Success).</summary>
    public class Status
    {
        /// <summary>
        /// Null when no samlp:StatusCode child was found.
        /// </summary>
        private readonly string _code;

        /// <summary>A status of the given code's local name, e.g. "Success".</summary>
        public Status(string code)
        {
            _code = code;
        }

        internal Status(XmlElement element)
        {
            // Only direct children are scanned, and the break keeps the first StatusCode.
            foreach (XmlElement child in Saml1Xml.ChildElements(element))
            {
                if (child.LocalName == "StatusCode" && child.NamespaceURI == Saml1Xml.ProtocolNamespace)
                {
                    string value = child.GetAttribute("Value");
                    int colon = value.IndexOf(':');
                    // For example, "samlp:Success" with samlp bound to the protocol namespace
                    // gives "Success". "x:Success" with x bound elsewhere stays whole, so
                    // IsSuccess is false.
                    _code = colon < 0 || child.GetNamespaceOfPrefix(value.Substring(0, colon)) != Saml1Xml.ProtocolNamespace
                        ? value : value.Substring(colon + 1);
                    break;
                }
            }
        }

        public bool IsSuccess()
        {
            return _code == "Success";
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = Saml1Xml.CreateProtocolElement(document, "Status");
            XmlElement code = Saml1Xml.CreateProtocolElement(document, "StatusCode");
            // A code that already contains a colon is written as given.
            code.SetAttribute("Value", _code.IndexOf(':') < 0 ? Saml1Xml.ProtocolPrefix + ":" + _code : _code);
            element.AppendChild(code);
            return element;
        }
    }
}

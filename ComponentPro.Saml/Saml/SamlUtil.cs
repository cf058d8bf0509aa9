using System.Xml;

namespace ComponentPro.Saml
{
    public static class SamlUtil
    {
        /// <summary>True when the element has its own ds:Signature child.</summary>
        public static bool IsSigned(XmlElement element)
        {
            return XmlSignatureUtil.GetSignature(element) != null;
        }
    }
}

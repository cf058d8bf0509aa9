using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace ComponentPro.Saml2
{
    /// <summary>
    /// XML encryption of SAML elements: the element is encrypted with the chosen method and a fresh
    /// session key, and the key is transported with RSA-OAEP for the certificate, all inside one
    /// xenc:EncryptedData wrapped in saml:EncryptedAssertion or saml:EncryptedAttribute.
    /// </summary>
    internal static class Saml2Encryption
    {
        /// <summary>Encrypts the element; the result is the root of its own document.</summary>
        public static XmlElement Encrypt(string wrapperName, XmlElement element, X509Certificate2 cert, EncryptionMethod encryptionMethod)
        {
            string method = encryptionMethod.KeyAlgorithm;
            using (SymmetricAlgorithm sessionKey = CreateAlgorithm(method))
            {
                EncryptedKey encryptedKey = new EncryptedKey();
                encryptedKey.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl);
                encryptedKey.CipherData = new CipherData(EncryptedXml.EncryptKey(sessionKey.Key, (RSA)cert.PublicKey.Key, true));
                encryptedKey.KeyInfo.AddClause(new KeyInfoX509Data(cert));

                EncryptedData encryptedData = new EncryptedData();
                encryptedData.Type = EncryptedXml.XmlEncElementUrl;
                encryptedData.EncryptionMethod = new EncryptionMethod(CbcMethod(method));
                encryptedData.CipherData = new CipherData(new EncryptedXml().EncryptData(element, sessionKey, false));
                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

                XmlDocument document = Saml2Xml.NewDocument();
                XmlElement wrapper = Saml2Xml.CreateElement(document, wrapperName);
                wrapper.SetAttribute("xmlns:saml", Saml2Xml.AssertionNamespace);
                wrapper.AppendChild(document.ImportNode(encryptedData.GetXml(), true));
                document.AppendChild(wrapper);
                return wrapper;
            }
        }

        /// <summary>
        /// Decrypts the wrapped element with the private key. A null method means the one the
        /// EncryptedData names; a method of another cipher than that one is refused.
        /// </summary>
        public static XmlElement Decrypt(XmlElement wrapper, AsymmetricAlgorithm key, EncryptionMethod encryptionMethod)
        {
            XmlElement dataElement = (XmlElement)wrapper.GetElementsByTagName("EncryptedData", EncryptedXml.XmlEncNamespaceUrl)[0];
            XmlElement keyElement = (XmlElement)wrapper.GetElementsByTagName("EncryptedKey", EncryptedXml.XmlEncNamespaceUrl)[0];
            if (dataElement == null || keyElement == null)
                throw new CryptographicException("The element holds no xenc:EncryptedData with an xenc:EncryptedKey.");

            EncryptedData encryptedData = new EncryptedData();
            encryptedData.LoadXml(dataElement);
            string method = encryptedData.EncryptionMethod.KeyAlgorithm;
            if (encryptionMethod != null && CbcMethod(encryptionMethod.KeyAlgorithm) != CbcMethod(method))
                throw new CryptographicException("The data is encrypted with " + method + ", not with " + encryptionMethod.KeyAlgorithm + ".");

            EncryptedKey encryptedKey = new EncryptedKey();
            encryptedKey.LoadXml(keyElement);
            bool useOaep = encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl;
            using (SymmetricAlgorithm sessionKey = CreateAlgorithm(method))
            {
                sessionKey.Key = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, (RSA)key, useOaep);
                // EncryptedXml finds the IV's size only for the -cbc names.
                encryptedData.EncryptionMethod = new EncryptionMethod(CbcMethod(method));
                byte[] plain = new EncryptedXml().DecryptData(encryptedData, sessionKey);
                XmlDocument document = Saml2Xml.NewDocument();
                document.LoadXml(Encoding.UTF8.GetString(plain));
                return document.DocumentElement;
            }
        }

        /// <summary>The -cbc method of the block cipher a method stands for (a key-wrap name: the cipher of the same size).</summary>
        private static string CbcMethod(string method)
        {
            switch (method)
            {
                case EncryptedXml.XmlEncTripleDESUrl:
                case EncryptedXml.XmlEncTripleDESKeyWrapUrl:
                    return EncryptedXml.XmlEncTripleDESUrl;
                case EncryptedXml.XmlEncAES128Url:
                case EncryptedXml.XmlEncAES128KeyWrapUrl:
                    return EncryptedXml.XmlEncAES128Url;
                case EncryptedXml.XmlEncAES192Url:
                case EncryptedXml.XmlEncAES192KeyWrapUrl:
                    return EncryptedXml.XmlEncAES192Url;
                case EncryptedXml.XmlEncAES256Url:
                case EncryptedXml.XmlEncAES256KeyWrapUrl:
                    return EncryptedXml.XmlEncAES256Url;
                default:
                    throw new CryptographicException("Unsupported encryption method " + method + ".");
            }
        }

        /// <summary>The block cipher for the method, with a fresh key (CryptoConfig doesn't map these names on mono).</summary>
        private static SymmetricAlgorithm CreateAlgorithm(string method)
        {
            switch (CbcMethod(method))
            {
                case EncryptedXml.XmlEncTripleDESUrl:
                    return TripleDES.Create();
                case EncryptedXml.XmlEncAES128Url:
                    return CreateAes(128);
                case EncryptedXml.XmlEncAES192Url:
                    return CreateAes(192);
                default:
                    return CreateAes(256);
            }
        }

        private static SymmetricAlgorithm CreateAes(int keySize)
        {
            Aes aes = Aes.Create();
            aes.KeySize = keySize;
            return aes;
        }
    }
}

using System.Security.Cryptography;
using System.Text;

namespace ComponentPro.Saml.Binding
{
    /// <summary>The parts an artifact is made of: the source id of its issuer and a random handle.</summary>
    public static class SamlArtifact
    {
        /// <summary>The source id of an issuer: the SHA-1 hash (20 bytes) of its identifier.</summary>
        public static byte[] GetSourceId(string issuer)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(issuer));
            }
        }

        /// <summary>A new assertion handle: 20 random bytes.</summary>
        public static byte[] GetHandle()
        {
            byte[] handle = new byte[20];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(handle);
            }
            return handle;
        }
    }
}

using System;

namespace ComponentPro.Saml1.Binding
{
    /// <summary>A SAML 1.1 artifact of type 0x0001: type code, 20-byte source id, 20-byte assertion handle.</summary>
    public class Saml1ArtifactType0001
    {
        private readonly byte[] _sourceId;
        private readonly byte[] _handle;

        public Saml1ArtifactType0001(byte[] sourceId, byte[] handle)
        {
            _sourceId = sourceId;
            _handle = handle;
        }

        /// <summary>The artifact as it travels: base64 of the type code followed by source id and handle.</summary>
        public override string ToString()
        {
            byte[] bytes = new byte[2 + _sourceId.Length + _handle.Length];
            bytes[1] = 0x01;
            Buffer.BlockCopy(_sourceId, 0, bytes, 2, _sourceId.Length);
            Buffer.BlockCopy(_handle, 0, bytes, 2 + _sourceId.Length, _handle.Length);
            return Convert.ToBase64String(bytes);
        }
    }
}

// Stand-in for the game server's side of the client's body encryption (the client's Encryptor):
// AES-256-CBC, PKCS7, key = SHA-256 of the shared protocol key, a random 16-byte IV before the cipher text.
using System;
using System.Security.Cryptography;
using System.Text;

namespace GameServerStandIn
{
    public sealed class ProtocolCrypto
    {
        private readonly byte[] _key;

        public ProtocolCrypto(string protocolKey)
        {
            _key = SHA256.HashData(Encoding.UTF8.GetBytes(protocolKey));
        }

        public byte[] Encrypt(byte[] plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] iv = RandomNumberGenerator.GetBytes(16);
                byte[] body = aes.EncryptCbc(plain, iv, PaddingMode.PKCS7);
                byte[] result = new byte[iv.Length + body.Length];
                Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                Buffer.BlockCopy(body, 0, result, iv.Length, body.Length);
                return result;
            }
        }

        /// <summary>Null when the data does not decrypt under the key.</summary>
        public byte[] Decrypt(byte[] data)
        {
            if (data == null || data.Length < 32 || (data.Length - 16) % 16 != 0)
            {
                return null;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                try
                {
                    return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), new ReadOnlySpan<byte>(data, 0, 16), PaddingMode.PKCS7);
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }
    }
}

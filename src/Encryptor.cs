using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts request bodies and decrypts replies for calls sent encrypted (LoaderInfo.ForceEncrypt
/// or the manifest's "en" flag). The wire form is AES-256-CBC with PKCS7 padding: a random 16-byte
/// IV followed by the cipher text, under a key derived (SHA-256) from the protocol key shared with
/// the game server. The server answers an encrypted request in the same form.
/// </summary>
public static class Encryptor
{
    /// <summary>
    /// The protocol key the game server holds as well (see the server's "encrypt_key" setting).
    /// </summary>
    public const string PROTOCOL_KEY = "gdata-v1-protocol-key";

    private static readonly object _lock = new object();
    private static Aes _aes;

    private static Aes Cipher
    {
        get
        {
            if (_aes == null)
            {
                _aes = Aes.Create();
                _aes.Mode = CipherMode.CBC;
                _aes.Padding = PaddingMode.PKCS7;
                using (SHA256 sha = SHA256.Create())
                {
                    _aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(PROTOCOL_KEY));
                }
            }
            return _aes;
        }
    }

    public static byte[] Encode(byte[] plain)
    {
        if (plain == null)
        {
            return null;
        }
        lock (_lock)
        {
            byte[] iv = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            using (ICryptoTransform encryptor = Cipher.CreateEncryptor(Cipher.Key, iv))
            {
                byte[] body = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] result = new byte[iv.Length + body.Length];
                Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                Buffer.BlockCopy(body, 0, result, iv.Length, body.Length);
                return result;
            }
        }
    }

    /// <summary>
    /// Undoes Encode; null when the data is too short or does not decrypt under the key.
    /// </summary>
    public static byte[] Decode(byte[] data)
    {
        if (data == null || data.Length < 32 || (data.Length - 16) % 16 != 0)
        {
            return null;
        }
        lock (_lock)
        {
            byte[] iv = new byte[16];
            Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
            try
            {
                using (ICryptoTransform decryptor = Cipher.CreateDecryptor(Cipher.Key, iv))
                {
                    return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The reply of a call as text: decrypted first when the call went out encrypted. Null when
    /// there is no reply or it does not decrypt.
    /// </summary>
    public static string LoaderDecode(LoaderInfo info)
    {
        if (info == null || info.ResData == null)
        {
            return null;
        }
        byte[] plain = info.Encrypted ? Decode(info.ResData) : info.ResData;
        if (plain == null)
        {
            D.error("[Encryptor] reply of {0} does not decrypt", info.Action);
            return null;
        }
        return Encoding.UTF8.GetString(plain);
    }

    /// <summary>
    /// Releases the cipher; the next Encode or Decode sets it up again.
    /// </summary>
    public static void Close()
    {
        lock (_lock)
        {
            if (_aes != null)
            {
                _aes.Dispose();
                _aes = null;
            }
        }
    }
}

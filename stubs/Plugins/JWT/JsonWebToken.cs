// Replacement for the JWT library's static JsonWebToken class (namespace JWT):
// JsonWebToken.DecodeToObject(token, key, verify) for HS256 tokens. The signature is an HMAC SHA-256
// of "header.payload" with the key (computed by .NET's HMACSHA256); with verify a token whose header is
// not HS256, whose signature does not match or whose "exp" time has passed throws
// SignatureVerificationException. The payload is read with Newtonsoft.Json and comes back as a
// Hashtable, nested objects as Hashtable, arrays as ArrayList.
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace JWT
{
    public static class JsonWebToken
    {
        public static object DecodeToObject(string token, string key, bool verify)
        {
            string[] parts = token.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException("Token must consist of 3 delimited by dot parts");
            }
            JObject header = JObject.Parse(Encoding.UTF8.GetString(Base64UrlDecode(parts[0])));
            JObject payload = JObject.Parse(Encoding.UTF8.GetString(Base64UrlDecode(parts[1])));

            if (verify)
            {
                if ((string)header["alg"] != "HS256")
                {
                    throw new SignatureVerificationException("Algorithm not supported: " + header["alg"]);
                }
                byte[] expected;
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                {
                    expected = hmac.ComputeHash(Encoding.UTF8.GetBytes(parts[0] + "." + parts[1]));
                }
                if (!CryptographicOperations.FixedTimeEquals(expected, Base64UrlDecode(parts[2])))
                {
                    throw new SignatureVerificationException("Invalid signature");
                }
                JToken exp = payload["exp"];
                if (exp != null && exp.Type != JTokenType.Null && DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= (long)(double)exp)
                {
                    throw new SignatureVerificationException("Token has expired");
                }
            }
            return ToPlain(payload);
        }

        private static byte[] Base64UrlDecode(string input)
        {
            string s = input.Replace('-', '+').Replace('_', '/');
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            return Convert.FromBase64String(s);
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = ToPlain(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    /// <summary>Thrown when a token fails verification.</summary>
    public class SignatureVerificationException : Exception
    {
        public SignatureVerificationException(string message) : base(message)
        {
        }
    }
}

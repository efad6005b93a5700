// Stand-in for the game server's session token: a JSON Web Token signed with HMAC SHA-256 under the
// server's secret, carrying the player's uid, as the client's login step decodes it.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
    public static class SessionToken
    {
        public static string Create(long uid, string secret, long issuedAt)
        {
            JsonObject header = new JsonObject { ["alg"] = "HS256", ["typ"] = "JWT" };
            JsonObject claims = new JsonObject { ["uid"] = uid, ["iat"] = issuedAt };
            string unsigned = Base64Url(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." + Base64Url(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            byte[] signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(unsigned));
            return unsigned + "." + Base64Url(signature);
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}

/*
 * Computes an HMAC-SHA1 over the request values with the UTF-8 secret as the key and returns it in
 * Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Belrevel.Lobby.Helpers
{
    /// <summary>
    /// Signs request values with the session hash, as the lobby API checks them.
    /// </summary>
    public static class SignatureHelper
    {
        public static string Sign(IDictionary<string, string> data, string secretKey)
        {
            byte[] secretBytes = Encoding.UTF8.GetBytes(secretKey);

            // Pairs are sorted by key, so their insertion order does not matter: {b=2, a=1} is
            // signed as "a=1&b=2". Keys and values go in unescaped.
            var rawData = string.Join("&", data.OrderBy(pair => pair.Key).Select(pair => string.Format("{0}={1}", pair.Key, pair.Value)).ToArray());
            byte[] byteData = Encoding.UTF8.GetBytes(rawData);

            using (var hashMaker = new HMACSHA1(secretBytes))
            {
                byte[] hashMessage = hashMaker.ComputeHash(byteData);
                return Convert.ToBase64String(hashMessage);
            }
        }
    }
}

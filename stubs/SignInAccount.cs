// Shared by the sign-in stand-ins (Google, Facebook, Apple; compiled into each): the device's account
// for a sign-in service, read from its setting "email;given names;family names" (unset: the user
// cancels), and an unsigned JWT-shaped ID token that carries it.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace StandIns
{
    internal class SignInAccount
    {
        public string Email, GivenName, FamilyName;

        // A hash of the e-mail, so the same account always gets the same ids and tokens.
        public byte[] Hash;

        public string Name => (GivenName + " " + FamilyName).Trim();

        // Google's numeric user id, the same in its Android and browser sign-ins.
        public string GoogleId => "1" + (BitConverter.ToUInt64(Hash, 0) % 10000000000000000000UL).ToString("D19");

        public static SignInAccount FromSetting(string setting)
        {
            var value = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrWhiteSpace(value))
                return null;
            var p = (value + ";;").Split(';');
            var email = p[0].Trim();
            using (var sha = SHA256.Create())
                return new SignInAccount { Email = email, GivenName = p[1].Trim(), FamilyName = p[2].Trim(), Hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant())) };
        }

        // An ID token as the service signs it, less the signature: header.payload.
        public string IdToken(string sub)
        {
            var claims = new Dictionary<string, string> { ["email"] = Email, ["given_name"] = GivenName, ["family_name"] = FamilyName, ["sub"] = sub };
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonConvert.SerializeObject(claims)) + ".";
        }

        public static string Base64Url(string s) => Base64Url(Encoding.UTF8.GetBytes(s));

        public static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

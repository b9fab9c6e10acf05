using System;
using System.Security.Cryptography;

namespace App.Hardware
{
    /// <summary>
    /// An RSA key pair. Its text is the Base64 of its PKCS#1 private key.
    /// </summary>
    internal sealed class KeyPair
    {
        private RSA rsa;

        /// <summary>
        /// This loads the key pair from its text. Empty text leaves it without a key.
        /// </summary>
        internal void ParseProtectedKey(string text)
        {
            rsa = null;
            if (text.Length > 0)
            {
                rsa = RSA.Create();
                rsa.ImportRSAPrivateKey(Convert.FromBase64String(text), out _);
            }
        }

        internal string ToEncodedString()
        {
            return rsa == null ? "" : Convert.ToBase64String(rsa.ExportRSAPrivateKey());
        }

        internal RSA GetRsa()
        {
            return rsa;
        }

        internal byte[] GetKeyBytes()
        {
            return rsa.ExportRSAPublicKey();
        }

        internal static byte[] SignData(object keyPair, object data)
        {
            return ((KeyPair)keyPair).rsa.SignData((byte[])data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}

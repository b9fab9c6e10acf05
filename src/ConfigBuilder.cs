using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace App.Hardware
{
    internal sealed partial class ConfigBuilder
    {
        // The AES-256 key that settings files and blocks are encrypted with.
        private static readonly byte[] Key =
        {
            0x3a, 0x91, 0x5c, 0x07, 0xe2, 0x4b, 0xd8, 0x16, 0x6f, 0xa3, 0x20, 0xc9, 0x75, 0x0e, 0xb4, 0x52,
            0x89, 0x1d, 0xf6, 0x63, 0x2c, 0xbe, 0x47, 0x90, 0x05, 0xda, 0x7b, 0x34, 0xe8, 0x61, 0x9f, 0xc2
        };

        /// <summary>
        /// This encrypts the whole stream. The result is the random IV followed by the AES-CBC
        /// ciphertext.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal byte[] EncryptStream(MemoryStream stream, bool close)
        {
            byte[] data = ReadAll(stream, close);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = aes.IV;
                byte[] encrypted = aes.EncryptCbc(data, iv);
                byte[] result = new byte[iv.Length + encrypted.Length];
                iv.CopyTo(result, 0);
                encrypted.CopyTo(result, iv.Length);
                return result;
            }
        }

        /// <summary>
        /// The counterpart of EncryptStream. Data that was not encrypted with the key mostly throws
        /// CryptographicException, and data shorter than the IV ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal byte[] DecryptStream(MemoryStream stream, bool close)
        {
            byte[] data = ReadAll(stream, close);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                int ivLength = aes.BlockSize / 8;
                return aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
            }
        }

        /// <summary>
        /// This reads the whole stream, whatever its position, and with close set closes it.
        /// </summary>
        private static byte[] ReadAll(MemoryStream stream, bool close)
        {
            byte[] data = stream.ToArray();
            if (close)
            {
                stream.Close();
            }
            return data;
        }

        internal sealed partial class ForwardingHelpers
        {
            // The stored paths. The load methods fill them from the settings entry.
            public string Address;
            public string abs;
            public string BackupPath;
            public string BasePath;
            public string act;
            public string Context;

            // A caller can load a trusted key pair into this with ParseKey.
            public KeyPair KeyContainer = new KeyPair();

            public bool AutoSave;

            /// <summary>
            /// This fills the path fields from the settings entry of the buffer. A missing value
            /// gives an empty string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ReadPaths(ByteBuffer buffer)
            {
                object settings = GetEntry(GetFields(buffer), nameof(ForwardingHelpers));
                Address = (string)GetValueFromStore(settings, nameof(Address));
                abs = (string)GetValueFromStore(settings, nameof(abs));
                BackupPath = (string)GetValueFromStore(settings, nameof(BackupPath));
                BasePath = (string)GetValueFromStore(settings, nameof(BasePath));
                act = (string)GetValueFromStore(settings, nameof(act));
                Context = (string)GetValueFromStore(settings, nameof(Context));
            }

            /// <summary>
            /// This applies a payload: the path fields as ReadPaths reads them, and the key pair
            /// that the entry holds.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void ApplyPayload(ByteBuffer buffer)
            {
                ReadPaths(buffer);
                ParseKey(KeyContainer, GetValueFromStore(GetEntry(GetFields(buffer), nameof(ForwardingHelpers)), nameof(KeyContainer)));
            }

            /// <summary>
            /// A rooted value is returned as it is. A relative one is combined with the folder of
            /// the settings file and returned as a full path.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static string ResolveRelative(string settingsPath, string value)
            {
                if (IsRooted(value))
                {
                    return value;
                }
                return Path.GetFullPath(value, (string)GetDirectory(Path.GetFullPath(settingsPath)));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool VerifySignature(object rsa, byte[] payload, byte[] signature)
            {
                return ((RSA)rsa).VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object DecryptWith(object builder, object stream, bool close)
            {
                // This is the decrypt counterpart of EncryptWith.
                return ((ConfigBuilder)builder).DecryptStream((MemoryStream)stream, close);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetStreamPosition(object stream, long position)
            {
                ((Stream)stream).Position = position;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static long GetStreamLength(object stream)
            {
                return ((Stream)stream).Length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ReadStream(object stream, byte[] buffer, int offset, int count)
            {
                // This can return fewer bytes than count; a local file gives them all.
                return ((Stream)stream).Read(buffer, offset, count);
            }
        }
    }
}

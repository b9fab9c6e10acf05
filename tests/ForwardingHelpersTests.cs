/*
 * Checks each ForwardingHelpers loader against settings built in memory: encrypted files, plain
 * files, raw bytes and signed envelopes. Each test writes into its own temporary folder, which
 * Dispose deletes, and signs with one RSA key shared by the class. AssertResolved holds the
 * expected result of path resolution: relative values are joined to the file's folder, while
 * rooted and empty values are kept.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Hardware;
using App.Native;
using Xunit;
using Helpers = App.Hardware.ConfigBuilder.ForwardingHelpers;

namespace Security.Tests
{
    public class ForwardingHelpersTests : IDisposable
    {
        /// <summary>
        /// Created once for the class, so every test and the trusted helper share the same key text
        /// and can compare against it.
        /// </summary>
        private static readonly string KeyText = Convert.ToBase64String(RSA.Create(2048).ExportRSAPrivateKey());
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        private readonly Helpers trusted = new Helpers();

        public ForwardingHelpersTests()
        {
            Helpers.InitializeRuntime();
            // trusted holds the key pair that signed envelopes are checked against.
            Helpers.ParseKey(trusted.KeyContainer, KeyText);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string Settings(string key)
        {
            // Address and Context are relative, BackupPath is rooted, BasePath is a parent step,
            // and abs and act are empty, so one document covers each resolution case.
            return "<settings><ForwardingHelpers Address=\"a/b.txt\" abs=\"\" BackupPath=\"/abs/c\" BasePath=\"..\" act=\"\" Context=\"d\" KeyContainer=\"" + key + "\"/></settings>";
        }

        private static byte[] Encrypt(string text)
        {
            return (byte[])Helpers.EncryptWith(new ConfigBuilder(), new MemoryStream(Encoding.UTF8.GetBytes(text)), true);
        }

        private byte[] Envelope(bool tamper)
        {
            byte[] payload = Encrypt(Settings(KeyText));
            // The signature covers the encrypted payload bytes, not the settings text inside them.
            byte[] signature = (byte[])Helpers.SignData(trusted.KeyContainer, payload);
            if (tamper)
            {
                // Flipping the low bit of the first byte is enough to make verification fail.
                signature[0] ^= 1;
            }
            // The envelope is itself encrypted, so loaders decrypt it first and then find the
            // payload and signature as Base64 attributes.
            return Encrypt("<settings><" + ProcessMemory.DecryptString(26914) + " " + ProcessMemory.DecryptString(26962) + "=\"" + Convert.ToBase64String(payload) + "\" " + ProcessMemory.DecryptString(26992) + "=\"" + Convert.ToBase64String(signature) + "\"/></settings>");
        }

        private string Write(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private void AssertResolved(Helpers helpers)
        {
            Assert.Equal(Path.Combine(dir, "a", "b.txt"), helpers.Address);
            Assert.Equal("", helpers.abs);
            Assert.Equal("/abs/c", helpers.BackupPath);
            // A BasePath of ".." climbs one level, so with dir at /tmp/x it resolves to /tmp.
            Assert.Equal(Path.GetDirectoryName(dir), helpers.BasePath);
            Assert.Equal("", helpers.act);
            Assert.Equal(Path.Combine(dir, "d"), helpers.Context);
        }

        [Fact]
        public void DecryptFile_ResolvesPathsAgainstTheFileFolder()
        {
            Helpers helpers = new Helpers();
            helpers.DecryptFile(Write("settings.enc", Encrypt(Settings(""))));
            AssertResolved(helpers);
        }

        [Fact]
        public void SetPaths_ResolvesPathsOfAPlainFile()
        {
            Helpers helpers = new Helpers();
            helpers.SetPaths(Write("settings.xml", Encoding.UTF8.GetBytes(Settings(""))));
            AssertResolved(helpers);
        }

        [Fact]
        public void DecryptBytes_FillsPathsUnresolved()
        {
            Helpers helpers = new Helpers();
            // Raw bytes have no file folder, so values are kept exactly as written.
            helpers.DecryptBytes(Encrypt(Settings("")));
            Assert.Equal("a/b.txt", helpers.Address);
            Assert.Equal("..", helpers.BasePath);
        }

        [Fact]
        public void ProcessBytes_AppliesSignedAndUnsignedData()
        {
            Helpers signed = new Helpers();
            // With signed set, the envelope is verified against trusted, its payload is applied
            // including the key, and AutoSave ends true.
            signed.ProcessBytes(Envelope(false), true, trusted);
            Assert.Equal("a/b.txt", signed.Address);
            Assert.Equal(KeyText, Helpers.GetKeyText(signed.KeyContainer));
            Assert.True(signed.AutoSave);

            Helpers unsigned = new Helpers();
            // With signed false, the bytes are the settings document itself, and AutoSave stays
            // false.
            unsigned.ProcessBytes(Encrypt(Settings(KeyText)), false, trusted);
            Assert.Equal("d", unsigned.Context);
            Assert.Equal(KeyText, Helpers.GetKeyText(unsigned.KeyContainer));
            Assert.False(unsigned.AutoSave);
        }

        [Fact]
        public void ProcessBytes_TamperedSignatureClearsTheKeyAndAppliesNothing()
        {
            Helpers helpers = new Helpers();
            // Loading a key first makes it visible that a failed verification clears it.
            Helpers.ParseKey(helpers.KeyContainer, KeyText);
            helpers.ProcessBytes(Envelope(true), true, trusted);
            Assert.Null(Helpers.GetKeyValue(helpers.KeyContainer));
            Assert.Null(helpers.Address);
            // AutoSave is set even though the payload was rejected.
            Assert.True(helpers.AutoSave);
        }

        [Fact]
        public void ProcessFileSafe_AppliesASignedFile()
        {
            Helpers helpers = new Helpers();
            helpers.ProcessFileSafe(Write("settings.signed", Envelope(false)), true, trusted);
            Assert.Equal("/abs/c", helpers.BackupPath);
            Assert.Equal(KeyText, Helpers.GetKeyText(helpers.KeyContainer));
        }

        [Fact]
        public void ProcessFileSafeAndProcessBytesSafe_FailuresLeaveAnEmptyKeyPairWithoutThrowing()
        {
            Helpers missing = new Helpers();
            Helpers.ParseKey(missing.KeyContainer, KeyText);
            // A missing file makes the load fail; the Safe variant does not throw but still clears
            // the key.
            missing.ProcessFileSafe(Path.Combine(dir, "missing"), true, trusted);
            Assert.Null(Helpers.GetKeyValue(missing.KeyContainer));

            Helpers garbage = new Helpers();
            Helpers.ParseKey(garbage.KeyContainer, KeyText);
            // These 22 bytes leave 6 after the 16-byte IV, which is not a whole AES block, so
            // decryption fails.
            garbage.ProcessBytesSafe(Encoding.UTF8.GetBytes("not encrypted settings"), false, trusted);
            Assert.Null(Helpers.GetKeyValue(garbage.KeyContainer));
        }

        [Fact]
        public void ReadFileBlock_ReturnsTheParsedBlockWithoutApplyingIt()
        {
            Helpers helpers = new Helpers();
            ByteBuffer block = helpers.ReadFileBlock(Write("settings.enc", Encrypt(Settings(""))));
            Assert.Equal("a/b.txt", Helpers.GetValueFromStore(Helpers.GetEntry(Helpers.GetFields(block), "ForwardingHelpers"), "Address"));
            // Reading a block leaves the helper's own fields untouched.
            Assert.Null(helpers.Address);
        }

        [Fact]
        public void Helpers_WorkOnRealValues()
        {
            // Each channel becomes two hex digits, so 0x12, 0x34 and 0x56 give #123456.
            Assert.Equal("#123456", Helpers.ColorToHex(Helpers.MakeColor(0x12, 0x34, 0x56)));
            Assert.Equal(Helpers.MakeColor(0x12, 0x34, 0x56), Helpers.ColorFromHex("#123456"));
            Assert.Equal(KeyText, Helpers.GetKeyText(trusted.KeyContainer));

            byte[] data = Encoding.UTF8.GetBytes("signed data");
            byte[] signature = (byte[])Helpers.SignData(trusted.KeyContainer, data);
            Assert.True(Helpers.VerifySignature(Helpers.GetKeyValue(trusted.KeyContainer), data, signature));
            Assert.False(Helpers.VerifySignature(Helpers.GetKeyValue(trusted.KeyContainer), Encoding.UTF8.GetBytes("other data"), signature));
        }
    }
}

/*
 * Runs the ForwardingHelpers loaders against one settings file named on the command line and
 * prints the fields each one fills. The file is first read as plain settings. It is then encrypted
 * into PATH.enc and read back. Finally it is wrapped with an RSA signature into PATH.signed and
 * loaded twice, the second time with one signature byte changed. InitializeRuntime runs before any
 * helper is used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Hardware;
using App.Native;
using Helpers = App.Hardware.ConfigBuilder.ForwardingHelpers;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- PATH");
    return 1;
}
string path = args[0];
Helpers.InitializeRuntime();

Console.WriteLine("== SetPaths " + path);
Helpers plain = new Helpers();
plain.SetPaths(path);
PrintPaths(plain);

Console.WriteLine("== DecryptFile " + path + ".enc");
byte[] encrypted = Encrypt(File.ReadAllBytes(path));
File.WriteAllBytes(path + ".enc", encrypted);
Helpers decrypted = new Helpers();
// DecryptFile resolves relative paths against the folder of PATH.enc, which is also the folder of
// PATH.
decrypted.DecryptFile(path + ".enc");
PrintPaths(decrypted);
Console.WriteLine("== ReadFileBlock " + path + ".enc");
Helpers.WriteToWriter(decrypted.ReadFileBlock(path + ".enc"), Console.Out);
Console.WriteLine();

Helpers trusted = new Helpers();
Helpers.ParseKey(trusted.KeyContainer, Convert.ToBase64String(RSA.Create(2048).ExportRSAPrivateKey()));
byte[] signature = (byte[])Helpers.SignData(trusted.KeyContainer, encrypted);
LoadSigned("signed");
// LoadSigned reads the captured signature array, so this flipped bit reaches the second envelope
// while the payload stays the same.
signature[0] ^= 1;
LoadSigned("signed, one signature byte changed");
return 0;

byte[] Encrypt(byte[] data)
{
    return (byte[])Helpers.EncryptWith(new ConfigBuilder(), new MemoryStream(data), true);
}

void LoadSigned(string title)
{
    Console.WriteLine("== ProcessFileSafe " + path + ".signed (" + title + ")");
    // The entry carries the encrypted payload in its first attribute and the signature in its
    // second, both as Base64, and the whole document is encrypted again before it is loaded.
    string envelope = "<settings><" + ProcessMemory.DecryptString(26914) + " " + ProcessMemory.DecryptString(26962) + "=\"" + Helpers.ToBase64(encrypted) + "\" " + ProcessMemory.DecryptString(26992) + "=\"" + Helpers.ToBase64(signature) + "\"/></settings>";
    File.WriteAllBytes(path + ".signed", Encrypt(Encoding.UTF8.GetBytes(envelope)));
    Helpers loaded = new Helpers();
    loaded.ProcessFileSafe(path + ".signed", true, trusted);
    PrintPaths(loaded);
    Console.WriteLine("AutoSave=" + loaded.AutoSave);
    Console.WriteLine("HoldsKey=" + (Helpers.GetKeyValue(loaded.KeyContainer) != null));
}

void PrintPaths(Helpers helpers)
{
    Console.WriteLine("Address=" + helpers.Address);
    Console.WriteLine("abs=" + helpers.abs);
    Console.WriteLine("BackupPath=" + helpers.BackupPath);
    Console.WriteLine("BasePath=" + helpers.BasePath);
    Console.WriteLine("act=" + helpers.act);
    Console.WriteLine("Context=" + helpers.Context);
}

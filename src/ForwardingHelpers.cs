/*
 * Turns encrypted configuration bytes, read from a file or passed in, into a ByteBuffer and
 * applies it to this object, alongside many small static wrappers that each forward one call to
 * the framework or to sibling types. Each load path copies the raw bytes into a MemoryStream, has
 * a fresh ConfigBuilder decrypt it through DecryptWith, copies the result into a second
 * MemoryStream rewound to position 0, and wraps that in a ByteBuffer. DecryptFile, DecryptBytes
 * and SetPaths then hand the buffer to ReadPaths. DecryptFile and SetPaths also pass each
 * non-empty path field through ResolveRelative together with the source path. ProcessBytes can
 * check a signature first and then recurse into its unsigned branch, which calls ApplyPayload, and
 * the Safe variants answer any failure by replacing KeyContainer with a new KeyPair.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using App.Native;

namespace App.Hardware
{
    internal sealed partial class ConfigBuilder
    {
        internal sealed partial class ForwardingHelpers
        {
            /// <summary>
            /// Reads the whole file at path into one array, decrypts it, loads the path fields
            /// through ReadPaths, then replaces each non-empty field among Address, abs,
            /// BackupPath, BasePath, act and Context with ResolveRelative(path, field). Empty
            /// fields are left unchanged. Each field must be non-null by then, because GetLength
            /// casts it to string and reads Length.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void DecryptFile(string path)
            {
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                SetStreamPosition(fileStream, 0L);
                // The array is sized to the full stream length, so one ReadStream call is asked
                // for every byte of the file.
                byte[] fileData = new byte[GetStreamLength(fileStream)];
                ReadStream(fileStream, fileData, 0, fileData.Length);
                // The file handle is released before decryption starts, so it is not held open
                // during the heavier work that follows.
                CloseStream(fileStream);
                MemoryStream input = new MemoryStream();
                // The input stream is not rewound after this write, so DecryptWith receives it
                // positioned at its end.
                WriteBytes(input, fileData, 0, fileData.Length);
                ConfigBuilder builder = new ConfigBuilder();
                // A new ConfigBuilder is made for each call, and the object result is cast to
                // byte[], so DecryptWith must return an array.
                byte[] decrypted = (byte[])DecryptWith(builder, input, true);
                // Giving the capacity up front lets the following write fit without the stream
                // growing.
                MemoryStream output = new MemoryStream(decrypted.Length);
                SetStreamPosition(output, 0L);
                WriteBytes(output, decrypted, 0, decrypted.Length);
                // Without this rewind the ByteBuffer would start reading at the end of the data it
                // was just given.
                SetStreamPosition(output, 0L);
                ByteBuffer buffer = new ByteBuffer(output);
                // The output stream is closed as soon as the ByteBuffer exists. ParseBlock is the
                // one load path that leaves it open.
                CloseStream(output);
                // ReadPaths fills the path fields from the decrypted buffer. It must run before the
                // relative-path resolution below, because that step reads those fields.
                ReadPaths(buffer);
                if (GetLength(Address) > 0)
                {
                    Address = ResolveRelative(path, Address);
                }
                if (GetLength(abs) > 0)
                {
                    abs = ResolveRelative(path, abs);
                }
                if (GetLength(BackupPath) > 0)
                {
                    BackupPath = ResolveRelative(path, BackupPath);
                }
                if (GetLength(BasePath) > 0)
                {
                    BasePath = ResolveRelative(path, BasePath);
                }
                if (GetLength(act) > 0)
                {
                    act = ResolveRelative(path, act);
                }
                if (GetLength(Context) > 0)
                {
                    Context = ResolveRelative(path, Context);
                }
            }

            /// <summary>
            /// Runs the same decrypt-and-ReadPaths pipeline as DecryptFile on bytes the caller
            /// already holds. With no source path, the fields ReadPaths sets are kept exactly as
            /// read.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void DecryptBytes(byte[] data)
            {
                MemoryStream input = new MemoryStream();
                WriteBytes(input, data, 0, data.Length);
                ConfigBuilder builder = new ConfigBuilder();
                byte[] decrypted = (byte[])DecryptWith(builder, input, true);
                MemoryStream output = new MemoryStream(decrypted.Length);
                SetStreamPosition(output, 0L);
                WriteBytes(output, decrypted, 0, decrypted.Length);
                SetStreamPosition(output, 0L);
                ByteBuffer buffer = new ByteBuffer(output);
                CloseStream(output);
                ReadPaths(buffer);
            }

            /// <summary>
            /// With signed set, data is an envelope holding a Base64 payload and a signature.
            /// Without it, data is decrypted and handed straight to ApplyPayload.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ProcessBytes(byte[] data, bool signed, ForwardingHelpers source)
            {
                // In the signed branch the decrypted envelope is searched for one named entry, and
                // two Base64 values are read from it: the payload and its signature.
                if (signed)
                {
                    MemoryStream input = new MemoryStream();
                    WriteBytes(input, data, 0, data.Length);
                    ConfigBuilder builder = new ConfigBuilder();
                    byte[] decrypted = (byte[])DecryptWith(builder, input, true);
                    MemoryStream output = new MemoryStream(decrypted.Length);
                    SetStreamPosition(output, 0L);
                    WriteBytes(output, decrypted, 0, decrypted.Length);
                    SetStreamPosition(output, 0L);
                    ByteBuffer buffer = new ByteBuffer(output);
                    CloseStream(output);
                    // The entry and value names come from ProcessMemory.DecryptString calls. If
                    // GetEntry returns anything other than CipherSettings, the cast throws, and
                    // the Safe wrappers catch that.
                    CipherSettings settings = (CipherSettings)GetEntry(GetFields(buffer), ProcessMemory.DecryptString(26914));
                    byte[] payload = (byte[])FromBase64(GetValueFromStore(settings, ProcessMemory.DecryptString(26962)));
                    byte[] signature = (byte[])FromBase64(GetValueFromStore(settings, ProcessMemory.DecryptString(26992)));
                    // The signature is checked with the key held by source, not by this instance,
                    // so source.KeyContainer must be set. What gets verified is the payload as
                    // decoded from Base64, before it is decrypted again.
                    if (VerifySignature(GetKeyValue(source.KeyContainer), payload, signature))
                    {
                        // The recursion passes false, so it goes at most one level deep, and the
                        // payload is itself encrypted data that the unsigned branch decrypts.
                        ProcessBytes(payload, false, source);
                    }
                    else
                    {
                        // When the check fails, nothing is applied. This instance's own key, not
                        // source's, is cleared if present and then replaced with a fresh KeyPair.
                        if (KeyContainer != null && GetKeyValue(KeyContainer) != null)
                        {
                            ClearKey(GetKeyValue(KeyContainer));
                        }
                        KeyContainer = new KeyPair();
                    }
                }
                else
                {
                    MemoryStream input = new MemoryStream();
                    WriteBytes(input, data, 0, data.Length);
                    ConfigBuilder builder = new ConfigBuilder();
                    byte[] decrypted = (byte[])DecryptWith(builder, input, true);
                    MemoryStream output = new MemoryStream(decrypted.Length);
                    SetStreamPosition(output, 0L);
                    WriteBytes(output, decrypted, 0, decrypted.Length);
                    SetStreamPosition(output, 0L);
                    ByteBuffer buffer = new ByteBuffer(output);
                    CloseStream(output);
                    // The unsigned branch passes the buffer to ApplyPayload rather than to
                    // ReadPaths.
                    ApplyPayload(buffer);
                }
                // Trace of a verified signed call: the inner call sets AutoSave to false, then the
                // outer call sets it to true, so AutoSave ends up matching the caller's flag.
                AutoSave = signed;
            }

            /// <summary>
            /// Decrypts data and returns the buffer without changing any field. The output stream
            /// is not closed here, so it stays usable through the returned ByteBuffer.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ByteBuffer ParseBlock(byte[] data)
            {
                MemoryStream input = new MemoryStream();
                WriteBytes(input, data, 0, data.Length);
                ConfigBuilder builder = new ConfigBuilder();
                byte[] decrypted = (byte[])DecryptWith(builder, input, true);
                MemoryStream output = new MemoryStream(decrypted.Length);
                SetStreamPosition(output, 0L);
                WriteBytes(output, decrypted, 0, decrypted.Length);
                SetStreamPosition(output, 0L);
                return new ByteBuffer(output);
            }

            /// <summary>
            /// Any exception from opening, reading or ProcessBytes, such as bad Base64 or a failed
            /// cast, is swallowed and answered with a key reset. If the failure comes before
            /// ProcessBytes reaches its last line, AutoSave keeps its earlier value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ProcessFileSafe(string path, bool signed, ForwardingHelpers source)
            {
                try
                {
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    SetStreamPosition(fileStream, 0L);
                    byte[] fileData = new byte[GetStreamLength(fileStream)];
                    ReadStream(fileStream, fileData, 0, fileData.Length);
                    CloseStream(fileStream);
                    this.ProcessBytes(fileData, signed, source);
                }
                catch
                {
                    if (this.KeyContainer != null && GetKeyValue(this.KeyContainer) != null)
                    {
                        ClearKey(GetKeyValue(this.KeyContainer));
                    }
                    this.KeyContainer = new KeyPair();
                }
            }

            /// <summary>
            /// Exceptions thrown inside ProcessBytes do not reach the caller.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ProcessBytesSafe(byte[] data, bool signed, ForwardingHelpers source)
            {
                try
                {
                    this.ProcessBytes(data, signed, source);
                }
                catch
                {
                    // This has the same reset-on-failure rule as ProcessFileSafe, but it applies to
                    // data the caller already holds.
                    if (this.KeyContainer != null && GetKeyValue(this.KeyContainer) != null)
                    {
                        ClearKey(GetKeyValue(this.KeyContainer));
                    }
                    this.KeyContainer = new KeyPair();
                }
            }

            /// <summary>
            /// Reads the entire file and returns ParseBlock's result, so fields and keys are left
            /// untouched.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ByteBuffer ReadFileBlock(string path)
            {
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                SetStreamPosition(fileStream, 0L);
                byte[] fileData = new byte[GetStreamLength(fileStream)];
                ReadStream(fileStream, fileData, 0, fileData.Length);
                CloseStream(fileStream);
                return this.ParseBlock(fileData);
            }

            /// <summary>
            /// Unlike DecryptFile, nothing is decrypted here: ReadPaths gets a ByteBuffer built
            /// directly from the path string, and the same string then serves as the base for
            /// ResolveRelative on each non-empty field.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetPaths(string path)
            {
                ReadPaths(new ByteBuffer(path));
                if (GetLength(Address) > 0)
                {
                    Address = ResolveRelative(path, Address);
                }
                if (GetLength(abs) > 0)
                {
                    abs = ResolveRelative(path, abs);
                }
                if (GetLength(BackupPath) > 0)
                {
                    BackupPath = ResolveRelative(path, BackupPath);
                }
                if (GetLength(BasePath) > 0)
                {
                    BasePath = ResolveRelative(path, BasePath);
                }
                if (GetLength(act) > 0)
                {
                    act = ResolveRelative(path, act);
                }
                if (GetLength(Context) > 0)
                {
                    Context = ResolveRelative(path, Context);
                }
            }

            /// <summary>
            /// Takes no input and returns nothing, so its whole effect lies in the called method.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InitializeRuntime()
            {
                f.Bootstrap.SLV0fFIsptsZtjvFft17();
            }

            /// <summary>
            /// Returns local time, not UTC.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static DateTime GetNow()
            {
                return DateTime.Now;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color GetDefaultColor()
            {
                return Color.White;
            }

            /// <summary>
            /// Alpha is fixed at 255, and each component must be 0 to 255 or FromArgb throws
            /// ArgumentException. MakeColor(255, 255, 255) has the same ARGB value as Color.White
            /// yet compares unequal with ==, because Color equality also checks whether the color
            /// is a named one.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color MakeColor(int red, int green, int blue)
            {
                return Color.FromArgb(red, green, blue);
            }

            /// <summary>
            /// Unlike most helpers here, this method lacks NoInlining, so the JIT may inline it.
            /// The same holds for AlwaysFalse.
            /// </summary>
            internal static bool AlwaysTrue()
            {
                return true;
            }

            internal static bool AlwaysFalse()
            {
                return false;
            }

            /// <summary>
            /// ClearKey casts this result to AsymmetricAlgorithm, so GetRsa has to return one for
            /// the reset paths to work.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetKeyValue(object keyPair)
            {
                return ((KeyPair)keyPair).GetRsa();
            }

            /// <summary>
            /// Clear releases the algorithm's resources, so the object must not be used afterwards.
            /// That is why every caller replaces KeyContainer right after clearing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ClearKey(object algorithm)
            {
                ((AsymmetricAlgorithm)algorithm).Clear();
            }

            /// <summary>
            /// The strings are passed on in the order name, namespaceUri, value.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetValueInStore(object settings, object name, object namespaceUri, object value)
            {
                ((CipherSettings)settings).SetValue((string)name, (string)namespaceUri, (string)value);
            }

            /// <summary>
            /// Calling ToString on a string returns the same instance, so this amounts to a cast
            /// that throws on null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToText(object value)
            {
                return ((string)value).ToString();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetKeyPart(object keyPair)
            {
                return ((KeyPair)keyPair).GetKeyBytes();
            }

            /// <summary>
            /// string.Concat treats a null argument as empty, so ConcatStrings(null, "x") gives
            /// "x".
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetKeyText(object keyPair)
            {
                return ((KeyPair)keyPair).ToEncodedString();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToStringValue(object keyPair)
            {
                return ((KeyPair)keyPair).ToString();
            }

            /// <summary>
            /// Hashtable enumeration order is unspecified, so callers must not rely on the order of
            /// entries.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetHashtableEnumerator(object table)
            {
                return ((Hashtable)table).GetEnumerator();
            }

            /// <summary>
            /// Valid only after MoveNext has returned true. Before that, or after the end, reading
            /// Key throws InvalidOperationException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetDictionaryKey(object enumerator)
            {
                return ((IDictionaryEnumerator)enumerator).Key;
            }

            /// <summary>
            /// Matching is ordinal. An empty oldValue throws ArgumentException, and a null newValue
            /// removes the matches.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ReplaceText(object value, object oldValue, object newValue)
            {
                return ((string)value).Replace((string)oldValue, (string)newValue);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetDictionaryValue(object enumerator)
            {
                return ((IDictionaryEnumerator)enumerator).Value;
            }

            /// <summary>
            /// Null elements in the array are treated as empty strings.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object JoinStrings(object values)
            {
                return string.Concat((string[])values);
            }

            /// <summary>
            /// The loop pattern is GetHashtableEnumerator, then MoveNext until it returns false,
            /// with GetDictionaryKey and GetDictionaryValue read between calls.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool MoveNext(object enumerator)
            {
                return ((IEnumerator)enumerator).MoveNext();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetFields(object buffer)
            {
                return ((ByteBuffer)buffer).GetFields();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddSettings(object fields, object settings)
            {
                ((FieldList)fields).Add((CipherSettings)settings);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatThree(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ColorToHex(Color color)
            {
                return ColorCodec.ColorToHex(color);
            }

            /// <summary>
            /// Pairs with FromBase64: the bytes {1, 2, 3} become "AQID".
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToBase64(object data)
            {
                return Convert.ToBase64String((byte[])data);
            }

            /// <summary>
            /// Writes to the writer without closing it. CloseWriter does that as a separate step.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteToWriter(object buffer, object writer)
            {
                ((ByteBuffer)buffer).Save((TextWriter)writer);
            }

            /// <summary>
            /// MemoryStream.ToArray still works after the stream is closed, so it can be called
            /// after CloseStream.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToByteArray(object stream)
            {
                return ((MemoryStream)stream).ToArray();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void CloseWriter(object writer)
            {
                ((TextWriter)writer).Close();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void CloseStream(object stream)
            {
                ((Stream)stream).Close();
            }

            /// <summary>
            /// The encrypting counterpart of the DecryptWith calls above. The close flag is passed
            /// through unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object EncryptWith(object builder, object stream, bool close)
            {
                return ((ConfigBuilder)builder).EncryptStream((MemoryStream)stream, close);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SignData(object keyPair, object data)
            {
                return KeyPair.SignData(keyPair, data);
            }

            /// <summary>
            /// The stream position advances by count, which is why the loaders rewind before
            /// reading.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteBytes(object stream, object data, int offset, int count)
            {
                ((Stream)stream).Write((byte[])data, offset, count);
            }

            /// <summary>
            /// For "C:\\a\\b.cfg" this returns "C:\\a". For a root path such as "C:\\" it returns
            /// null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetDirectory(object path)
            {
                return Path.GetDirectoryName((string)path);
            }

            /// <summary>
            /// Uses the current culture's casing rules.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToUpperText(object value)
            {
                return ((string)value).ToUpper();
            }

            /// <summary>
            /// The comparison is culture-sensitive. It returns -1 when search is not found and 0
            /// when search is empty.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int IndexOfText(object value, object search)
            {
                return ((string)value).IndexOf((string)search);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int GetLength(object value)
            {
                return ((string)value).Length;
            }

            /// <summary>
            /// A start equal to the length returns an empty string, and a start beyond it throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SubstringFrom(object value, int start)
            {
                return ((string)value).Substring(start);
            }

            /// <summary>
            /// Removes any of the listed characters from both ends. A null or empty array trims
            /// whitespace instead.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object TrimChars(object value, object chars)
            {
                return ((string)value).Trim((char[])chars);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static char GetCharAt(object value, int index)
            {
                return ((string)value)[index];
            }

            /// <summary>
            /// "C:\\x" and "\\x" count as rooted here, while "a\\b" does not.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsRooted(object path)
            {
                return Path.IsPathRooted((string)path);
            }

            /// <summary>
            /// Each argument goes through ToString, with null taken as empty, so ConcatObjects("a",
            /// 1, null) gives "a1".
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatObjects(object first, object second, object third)
            {
                return string.Concat(first, second, third);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object TrimText(object value)
            {
                return ((string)value).Trim();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SaveToFile(object buffer, object path)
            {
                ((ByteBuffer)buffer).Save((string)path);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetEntry(object fields, object name)
            {
                return ((FieldList)fields).GetEntry((string)name);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetValueFromStore(object settings, object name)
            {
                return ((CipherSettings)settings).GetValue((string)name);
            }

            /// <summary>
            /// Accepts "true" or "false" in any case, with surrounding whitespace allowed. Other
            /// text throws FormatException, and null throws ArgumentNullException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ParseBool(object value)
            {
                return bool.Parse((string)value);
            }

            /// <summary>
            /// Unlike int.Parse, Convert.ToInt32 returns 0 for null. "12" gives 12, and values
            /// outside the Int32 range throw OverflowException.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ParseInt(object value)
            {
                return Convert.ToInt32((string)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ParseKey(object keyPair, object value)
            {
                ((KeyPair)keyPair).ParseProtectedKey((string)value);
            }

            /// <summary>
            /// Adjacent separators produce empty entries: "a,,b" split on ',' gives "a", "", "b".
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SplitText(object value, object separators)
            {
                return ((string)value).Split((char[])separators);
            }

            /// <summary>
            /// A duplicate key throws ArgumentException and a null key throws
            /// ArgumentNullException, so the table cannot hold the same key twice.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void AddEntry(object table, object key, object value)
            {
                ((Hashtable)table).Add(key, value);
            }

            /// <summary>
            /// start plus length must not exceed the string's length, or
            /// ArgumentOutOfRangeException is thrown.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SubstringRange(object value, int start, int length)
            {
                return ((string)value).Substring(start, length);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static Color ColorFromHex(object value)
            {
                return ColorCodec.HexToColor(value);
            }

            /// <summary>
            /// Input that is not valid Base64 throws FormatException, which ProcessBytesSafe and
            /// ProcessFileSafe turn into a key reset. "AQID" decodes to {1, 2, 3}.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object FromBase64(object value)
            {
                return Convert.FromBase64String((string)value);
            }
        }
    }
}

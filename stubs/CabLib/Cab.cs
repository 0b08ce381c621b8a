// Stand-in for the third-party CabLib cabinet library (CabLib.Compress / CabLib.Extract), with only
// the members CabFile uses. It does not write Microsoft CAB files: it writes its own
// encrypted archive, readable only by this stand-in.
//
// File layout: "CLSA" magic, version byte, PBKDF2 iteration count (int32), 16-byte salt,
// 16-byte IV, AES-256-CBC ciphertext, HMAC-SHA256 (32 bytes) over everything before it.
// The AES and HMAC keys come from Rfc2898DeriveBytes(key, salt) (SHA-256). The plaintext is a
// Deflate-compressed list of entries: count, then per entry name, UTC last-write ticks, length,
// bytes. Archives are built and read in memory (meant for small settings exports).
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace CabLib
{
    internal static class CabFormat
    {
        internal static readonly byte[] Magic = Encoding.ASCII.GetBytes("CLSA");
        internal const byte Version = 1;
        internal const int Iterations = 20000;
        internal const int SaltSize = 16, IvSize = 16, MacSize = 32;
        internal const int HeaderSize = 4 + 1 + 4 + SaltSize + IvSize;

        // '\' and '/' both become the platform separator.
        internal static string NativePath(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        internal static void DeriveKeys(string key, byte[] salt, int iterations, out byte[] aesKey, out byte[] macKey)
        {
            using (var kdf = new Rfc2898DeriveBytes(key ?? "", salt, iterations, HashAlgorithmName.SHA256))
            {
                aesKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }
    }

    /// <summary>Packs files into one encrypted archive.</summary>
    public class Compress
    {
        private string key = "";

        public void SetEncryptionKey(string key)
        {
            this.key = key ?? "";
        }

        /// <summary>
        /// Each item of fileList is a string[] { fullPathOnDisk, nameInCab }.
        /// utcTime is ignored: last-write times are always stored in UTC and restored on extraction.
        /// splitSize is ignored: the archive is never split into several files.
        /// </summary>
        public void CompressFileList(ArrayList fileList, string cabPath, bool utcTime, int splitSize)
        {
            if (fileList == null) throw new ArgumentNullException("fileList");

            byte[] plain;
            using (var packed = new MemoryStream())
            {
                using (var deflate = new DeflateStream(packed, CompressionMode.Compress, true))
                using (var w = new BinaryWriter(deflate, Encoding.UTF8))
                {
                    w.Write(fileList.Count);
                    foreach (object item in fileList)
                    {
                        var pair = item as string[];
                        if (pair == null || pair.Length < 2 || pair[0] == null || pair[1] == null)
                            throw new ArgumentException("Each file list item must be string[] { pathOnDisk, nameInCab }.");
                        string src = CabFormat.NativePath(pair[0]);
                        byte[] data = File.ReadAllBytes(src);
                        w.Write(pair[1]);
                        w.Write(File.GetLastWriteTimeUtc(src).Ticks);
                        w.Write((long)data.Length);
                        w.Write(data);
                    }
                }
                plain = packed.ToArray();
            }

            byte[] salt = new byte[CabFormat.SaltSize];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            byte[] aesKey, macKey;
            CabFormat.DeriveKeys(key, salt, CabFormat.Iterations, out aesKey, out macKey);

            using (var output = new MemoryStream())
            {
                output.Write(CabFormat.Magic, 0, CabFormat.Magic.Length);
                output.WriteByte(CabFormat.Version);
                output.Write(BitConverter.GetBytes(CabFormat.Iterations), 0, 4);
                output.Write(salt, 0, salt.Length);
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.GenerateIV();
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var enc = aes.CreateEncryptor())
                    {
                        byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                        output.Write(cipher, 0, cipher.Length);
                    }
                }
                using (var hmac = new HMACSHA256(macKey))
                {
                    byte[] mac = hmac.ComputeHash(output.GetBuffer(), 0, (int)output.Length);
                    output.Write(mac, 0, mac.Length);
                }
                File.WriteAllBytes(CabFormat.NativePath(cabPath), output.ToArray());
            }
        }
    }

    /// <summary>Unpacks an archive written by <see cref="Compress"/>.</summary>
    public class Extract
    {
        private string key = "";

        public void SetDecryptionKey(string key)
        {
            this.key = key ?? "";
        }

        /// <summary>
        /// Writes every entry to targetFolder/nameInCab, creating folders as needed. Throws
        /// InvalidDataException, before writing anything, if the file is not such an archive,
        /// is damaged, or the key is wrong.
        /// </summary>
        public void ExtractFile(string cabPath, string targetFolder)
        {
            byte[] file = File.ReadAllBytes(CabFormat.NativePath(cabPath));
            if (file.Length < CabFormat.HeaderSize + CabFormat.MacSize)
                throw new InvalidDataException("Not a CabLib archive (too short).");
            for (int i = 0; i < CabFormat.Magic.Length; i++)
                if (file[i] != CabFormat.Magic[i])
                    throw new InvalidDataException("Not a CabLib archive (bad signature).");
            if (file[4] != CabFormat.Version)
                throw new InvalidDataException("Unsupported CabLib archive version " + file[4] + ".");
            int iterations = BitConverter.ToInt32(file, 5);
            if (iterations < 1 || iterations > 10000000)
                throw new InvalidDataException("Bad CabLib archive header.");
            byte[] salt = new byte[CabFormat.SaltSize];
            Buffer.BlockCopy(file, 9, salt, 0, salt.Length);
            byte[] iv = new byte[CabFormat.IvSize];
            Buffer.BlockCopy(file, 9 + CabFormat.SaltSize, iv, 0, iv.Length);

            byte[] aesKey, macKey;
            CabFormat.DeriveKeys(key, salt, iterations, out aesKey, out macKey);

            int macOffset = file.Length - CabFormat.MacSize;
            byte[] expected;
            using (var hmac = new HMACSHA256(macKey))
                expected = hmac.ComputeHash(file, 0, macOffset);
            int diff = 0;
            for (int i = 0; i < CabFormat.MacSize; i++)
                diff |= expected[i] ^ file[macOffset + i];
            if (diff != 0)
                throw new InvalidDataException("CabLib archive is damaged or the decryption key is wrong.");

            byte[] plain;
            using (var aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                    plain = dec.TransformFinalBlock(file, CabFormat.HeaderSize, macOffset - CabFormat.HeaderSize);
            }

            // Read and check every entry first, so a bad entry leaves no files behind.
            string root = Path.GetFullPath(CabFormat.NativePath(targetFolder));
            string rootPrefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            int count;
            string[] paths;
            long[] times;
            byte[][] datas;
            using (var r = new BinaryReader(new DeflateStream(new MemoryStream(plain), CompressionMode.Decompress), Encoding.UTF8))
            {
                count = r.ReadInt32();
                if (count < 0) throw new InvalidDataException("Bad CabLib entry count.");
                paths = new string[count];
                times = new long[count];
                datas = new byte[count][];
                for (int i = 0; i < count; i++)
                {
                    string name = CabFormat.NativePath(r.ReadString()).TrimStart(Path.DirectorySeparatorChar);
                    string full = Path.GetFullPath(Path.Combine(root, name));
                    if (name.Length == 0 || !full.StartsWith(rootPrefix, StringComparison.Ordinal))
                        throw new InvalidDataException("CabLib entry name leaves the target folder: " + name);
                    paths[i] = full;
                    times[i] = r.ReadInt64();
                    if (times[i] < 0 || times[i] > DateTime.MaxValue.Ticks) throw new InvalidDataException("Bad CabLib entry time.");
                    long length = r.ReadInt64();
                    if (length < 0 || length > int.MaxValue) throw new InvalidDataException("Bad CabLib entry length.");
                    datas[i] = r.ReadBytes((int)length);
                    if (datas[i].Length != length) throw new InvalidDataException("CabLib entry is truncated.");
                }
            }

            Directory.CreateDirectory(root);
            for (int i = 0; i < count; i++)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(paths[i]));
                File.WriteAllBytes(paths[i], datas[i]);
                File.SetLastWriteTimeUtc(paths[i], new DateTime(times[i], DateTimeKind.Utc));
            }
        }
    }
}

/*
 * Tests the extractor in three ways: running extractor.exe as its own process on an encrypted
 * package, round-tripping EncryptionUtilities with string and byte keys, and moving through
 * ChunkedStream with writes, seeks, reads and SetLength. The process test writes the package path,
 * target folder and key to standard input and takes empty standard error output as success.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using extractor;
using Xunit;

public class ExtractorTests
{
    // 32 ASCII characters, so the string-key rule uses their bytes unchanged.
    const string Key = "0123456789abcdef0123456789abcdef";

    /// <summary>
    /// Writes the three inputs one per line in that order, waits for exit, and returns all standard
    /// error text.
    /// </summary>
    static string Run(string package, string target, string key, string args = "")
    {
        var psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "extractor.exe"), args)
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        var p = Process.Start(psi);
        p.StandardInput.WriteLine(package);
        p.StandardInput.WriteLine(target);
        p.StandardInput.WriteLine(key);
        p.WaitForExit();
        return p.StandardError.ReadToEnd();
    }

    [Fact]
    public void ExtractorUnpacksPackageAndReportsWrongKey()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var target = Path.Combine(dir, "out");
        // An existing longer data/a.txt checks that extraction replaces the whole file rather than
        // only its first bytes.
        Directory.CreateDirectory(Path.Combine(target, "data"));
        File.WriteAllText(Path.Combine(target, "data", "a.txt"), "old content that is longer");

        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(archive.CreateEntry("data/a.txt").Open())) w.Write("new");
            using (var w = new StreamWriter(archive.CreateEntry("game.exe").Open())) w.Write("exe");
        }
        var iv = new byte[16];
        // The seeded IV keeps the package the same on every run.
        new Random(1).NextBytes(iv);
        var cipher = EncryptionUtilities.Encrypt(Encoding.UTF8.GetBytes(Key), iv, zip.ToArray());
        var package = Path.Combine(dir, "game.zip");
        // Package layout: 16-byte IV, the plain zip length as a 4-byte integer, then the AES data.
        File.WriteAllBytes(package, iv.Concat(BitConverter.GetBytes((int)zip.Length)).Concat(cipher).ToArray());

        // With the -delay argument and the right key, no error text may be written.
        Assert.Equal("", Run(package, target, Key, "-delay"));
        Assert.Equal("new", File.ReadAllText(Path.Combine(target, "data", "a.txt")));
        Assert.Equal("exe", File.ReadAllText(Path.Combine(target, "game.exe")));

        // A wrong key must produce error text.
        Assert.NotEqual("", Run(package, Path.Combine(dir, "bad"), "wrong key"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void EncryptionRoundTripsAndRejectsWrongKey()
    {
        // The string overloads take the IV as Base64.
        var iv = Convert.ToBase64String(new byte[16]);
        var cipher = Convert.ToBase64String(EncryptionUtilities.Encrypt("short key", iv, "secret value"));
        Assert.Equal("secret value", Encoding.UTF8.GetString(EncryptionUtilities.Decrypt("short key", iv, cipher)));
        // A different key must throw a CryptographicException rather than return wrong text.
        Assert.ThrowsAny<CryptographicException>(() => EncryptionUtilities.Decrypt("other key", iv, cipher));

        // The one-argument Encrypt and Decrypt pair round-trips with no key passed by the caller.
        Assert.Equal("plain", EncryptionUtilities.Decrypt(EncryptionUtilities.Encrypt("plain")));
    }

    [Fact]
    public void ChunkedStreamWorksAcrossChunkBorders()
    {
        using (var s = new ChunkedStream(4, 2)) // chunks from the third on are temp files
        {
            var data = Enumerable.Range(0, 14).Select(i => (byte)i).ToArray();
            s.Write(data, 0, data.Length);
            Assert.Equal(14, s.Length);
            Assert.Equal(14, s.Position);

            var buffer = new byte[20];
            s.Position = 0;
            Assert.Equal(14, s.Read(buffer, 0, 20));
            Assert.Equal(data, buffer.Take(14));

            // 14 - 12 = 2, so the six bytes written next cover positions 2 to 7 and leave Position
            // at 8.
            Assert.Equal(2, s.Seek(-12, SeekOrigin.End));
            s.Write(new byte[] { 90, 91, 92, 93, 94, 95 }, 0, 6);
            Assert.Equal(8, s.Position);
            Assert.Equal(4, s.Seek(-4, SeekOrigin.Current));
            // 8 - 4 = 4, then 4 + 3 = 7, so the read takes position 7, the last written byte 95,
            // then the original 8 and 9.
            Assert.Equal(7, s.Seek(3, SeekOrigin.Current));
            Assert.Equal(3, s.Read(buffer, 0, 3));
            Assert.Equal(new byte[] { 95, 8, 9 }, buffer.Take(3));

            // Position was 10 after that read; shrinking to 5 also moves it back to 5.
            s.SetLength(5);
            Assert.Equal(5, s.Length);
            Assert.Equal(5, s.Position);
            s.Position = 0;
            Assert.Equal(5, s.Read(buffer, 0, 20));
            Assert.Equal(new byte[] { 0, 1, 90, 91, 92 }, buffer.Take(5));

            s.Seek(9, SeekOrigin.Begin);
            // Seeking to 9 past the end of 5 bytes grows Length to 9 without any write.
            Assert.Equal(9, s.Length);
        }
    }
}

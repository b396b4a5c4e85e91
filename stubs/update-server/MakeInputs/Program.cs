// Stand-in input maker for the update server: writes a package in the extractor's format holding the stand-in LobbySD.exe, its app-version answer, settings.dll and apps-sd.cfg.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using extractor;

public static class MakeInputs
{
    public const string AppKey = "desktop-lobby-sd";
    public const string Version = "1.0.1";
    private const string PackageKey = "stand-in-package-key";

    /// <summary>make-inputs BASE-URL SERVER-FOLDER LAUNCHER-FOLDER, e.g. http://127.0.0.1:8765 /tmp/update-server /tmp/launcher</summary>
    static void Main(string[] args)
    {
        Make(args[0], args[1], args[2]);
    }

    public static void Make(string baseUrl, string serverFolder, string launcherFolder)
    {
        Directory.CreateDirectory(Path.Combine(serverFolder, "packages"));
        Directory.CreateDirectory(Path.Combine(serverFolder, "app-version"));
        Directory.CreateDirectory(launcherFolder);

        byte[] zip;
        using (var ms = new MemoryStream())
        {
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var entry = archive.CreateEntry("LobbySD.exe").Open())
            {
                var exe = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(MakeInputs).Assembly.Location), "LobbySD.exe"));
                entry.Write(exe, 0, exe.Length);
            }
            zip = ms.ToArray();
        }

        // The key bytes of a string key: its UTF-8 bytes over 1, 2, ... 32 (EncryptionUtilities.GetByteKeys).
        var key = new byte[32];
        for (int i = 0; i < key.Length; i++) key[i] = (byte)(i + 1);
        var keyText = Encoding.UTF8.GetBytes(PackageKey);
        Array.Copy(keyText, key, Math.Min(key.Length, keyText.Length));

        // The package as EncryptionUtilities.DecryptResource reads it: 16-byte IV, 4-byte length, AES data.
        var iv = new byte[16];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(iv);
        var packageName = AppKey + "-" + Version + ".pkg";
        using (var package = File.Create(Path.Combine(serverFolder, "packages", packageName)))
        {
            package.Write(iv, 0, iv.Length);
            package.Write(BitConverter.GetBytes(zip.Length), 0, 4);
            var data = EncryptionUtilities.Encrypt(key, iv, zip);
            package.Write(data, 0, data.Length);
        }

        File.WriteAllText(Path.Combine(serverFolder, "app-version", AppKey), string.Format(
            "{{\"Version\":\"{0}\",\"Location\":\"{1}/packages/{2}\",\"Key\":\"{3}\",\"Dependencies\":\"\"}}", Version, baseUrl, packageName, PackageKey));
        File.WriteAllText(Path.Combine(launcherFolder, "settings.dll"), EncryptionUtilities.Encrypt(baseUrl));
        File.WriteAllText(Path.Combine(launcherFolder, "apps-sd.cfg"), "{\"" + AppKey + "\":\"1.0.0\"}");
    }
}

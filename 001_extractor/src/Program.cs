using System;
using System.IO;
using System.IO.Compression;

namespace extractor
{
    static class Program
    {
        /// <summary>
        /// Standard input holds three lines: the package path, the target folder and the key. The
        /// launcher's "-delay" argument is accepted and changes nothing. Any error goes to standard
        /// error, which the callers treat as failure.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                var packagePath = Console.ReadLine();
                var targetPath  = Console.ReadLine();
                var key         = Console.ReadLine();

                byte[] useKey;
                EncryptionUtilities.GetByteKeys(key, out useKey);

                using (var input = File.OpenRead(packagePath))
                using (var data = EncryptionUtilities.DecryptResource(input, useKey))
                using (var archive = new ZipArchive(data, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var path = Path.Combine(targetPath, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        if (entry.Name.Length > 0)
                        {
                            entry.ExtractToFile(path, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
    }
}

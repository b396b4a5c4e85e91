// Stand-in for SevenZipSharp's SevenZipBase: the lobby only names the 7z library path; extraction is done by extractor.exe.
namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// The path of the 7z library that later archive calls would load.
        /// </summary>
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }
}

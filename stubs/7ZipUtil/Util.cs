// Stand-in for _7ZipUtil.Util, the packing helper of the 7ZipUtil library, which can't be
// had. Holds only what NordeRia's MainWindowViewModel calls, and hands the packing on to
// SharpZipLib.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace _7ZipUtil
{
    public static class Util
    {
        /// <summary>
        /// Packs the files into a new zip archive at zipFilePath, each under its own file name
        /// at the archive's root. A non-empty password encrypts the entries.
        /// </summary>
        public static void ZipEoSFile(string[] files, string zipFilePath, string password)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFilePath)))
            {
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                foreach (string file in files)
                {
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
                    using (FileStream source = File.OpenRead(file))
                        source.CopyTo(zip);
                }
            }
        }
    }
}

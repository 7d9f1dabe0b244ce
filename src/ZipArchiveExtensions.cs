/*
 * Adds an overwrite option to ZipArchive extraction by writing out one entry at a time.
 */
using System.IO;
using System.IO.Compression;

namespace Lan
{
    public static class ZipArchiveExtensions
    {
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            // Without overwrite, the library's own extraction runs, and it throws if a target file
            // already exists.
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // Each entry is extracted on its own; an exception from one entry is caught and
            // dropped, and the loop moves on to the next.
            foreach (ZipArchiveEntry file in archive.Entries)
            {
                try
                {
                    string completeFileName = Path.Combine(destinationDirectoryName, file.FullName);
                    if (file.Name == "")
                    {// Assuming Empty for Directory
                        Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                        continue;
                    }
                    // A file's folder need not have an entry of its own, so it is made here.
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
                    // Passing true lets ExtractToFile replace an existing file.
                    file.ExtractToFile(completeFileName, true);
                }
                catch
                {
                }

            }

        }
    }
}

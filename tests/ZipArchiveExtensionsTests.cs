using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Lan.Tests
{
    public class ZipArchiveExtensionsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipArchiveExtensionsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Builds an archive in memory. A name ending in a slash is a folder entry; every other
        /// name gets its own name as content.
        /// </summary>
        private static ZipArchive Archive(params string[] names)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string name in names)
                {
                    ZipArchiveEntry entry = archive.CreateEntry(name);
                    if (!name.EndsWith("/"))
                        using (var writer = new StreamWriter(entry.Open())) writer.Write(name);
                }
            }
            stream.Position = 0;
            return new ZipArchive(stream, ZipArchiveMode.Read);
        }

        [Fact]
        public void OverwriteReplacesStaleFilesAndMakesFolders()
        {
            File.WriteAllText(Path.Combine(dir, "Version.txt"), "stale");

            using (ZipArchive archive = Archive("Version.txt", "maps/one.map", "saves/"))
                archive.ExtractToDirectory(dir, true);

            Assert.Equal("Version.txt", File.ReadAllText(Path.Combine(dir, "Version.txt")));
            Assert.Equal("maps/one.map", File.ReadAllText(Path.Combine(dir, "maps", "one.map")));
            Assert.True(Directory.Exists(Path.Combine(dir, "saves")));
        }

        [Fact]
        public void WithoutOverwriteAnExistingFileThrows()
        {
            File.WriteAllText(Path.Combine(dir, "Version.txt"), "stale");

            using (ZipArchive archive = Archive("Version.txt"))
                Assert.ThrowsAny<IOException>(() => archive.ExtractToDirectory(dir, false));
            Assert.Equal("stale", File.ReadAllText(Path.Combine(dir, "Version.txt")));
        }

        [Fact]
        public void OverwriteSkipsAFailingEntryAndGoesOn()
        {
            Directory.CreateDirectory(Path.Combine(dir, "blocked"));

            using (ZipArchive archive = Archive("blocked", "after.txt"))
                archive.ExtractToDirectory(dir, true);

            Assert.True(Directory.Exists(Path.Combine(dir, "blocked")));
            Assert.Equal("after.txt", File.ReadAllText(Path.Combine(dir, "after.txt")));
        }
    }
}

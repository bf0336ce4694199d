using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace LorlaTec.Tests
{
    /// <summary>
    /// A ROM folder laid out as Android 5 lays it out, in a temporary folder, with small dex
    /// images embedded in its boot.oat and odex files. The program's working folder starts empty.
    /// </summary>
    internal sealed class Rom : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "rom-" + Guid.NewGuid().ToString("N"));

        public Rom()
        {
            Directory.CreateDirectory(Root);
            if (Directory.Exists(ToolPaths.WORKING_PATH)) { Directory.Delete(ToolPaths.WORKING_PATH, true); }
        }

        public string this[string relativePath] { get { return Path.Combine(Root, relativePath); } }

        /// <summary>A 0x70-byte dex header whose file_size covers the tag that follows it.</summary>
        public static byte[] Dex(string tag)
        {
            byte[] body = Encoding.ASCII.GetBytes(tag);
            byte[] dex = new byte[0x70 + body.Length];
            Encoding.ASCII.GetBytes("dex\n035\0").CopyTo(dex, 0);
            BitConverter.GetBytes(dex.Length).CopyTo(dex, 32);
            body.CopyTo(dex, 0x70);
            return dex;
        }

        /// <summary>An OAT file: a header, a location record per dex image, then the images.</summary>
        public static byte[] Oat(params string[] locations)
        {
            var oat = new MemoryStream();
            oat.Write(Encoding.ASCII.GetBytes("oat\n039\0"), 0, 8);
            foreach (string location in locations)
            {
                oat.Write(BitConverter.GetBytes(location.Length), 0, 4);
                oat.Write(Encoding.ASCII.GetBytes(location), 0, location.Length);
                oat.Write(new byte[12], 0, 12);
            }
            foreach (string location in locations)
            {
                byte[] dex = Dex(location);
                oat.Write(dex, 0, dex.Length);
            }
            return oat.ToArray();
        }

        public string Write(string relativePath, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this[relativePath]));
            File.WriteAllBytes(this[relativePath], content);
            return this[relativePath];
        }

        /// <summary>An apk or jar: a zip file that holds a manifest and no dex yet.</summary>
        public string Archive(string relativePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this[relativePath]));
            using (ZipArchive zip = ZipFile.Open(this[relativePath], ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("META-INF/MANIFEST.MF").Open()))
                {
                    writer.Write("Manifest-Version: 1.0\n");
                }
            }
            return this[relativePath];
        }

        /// <summary>Writes content to relativePath without its .xz and compresses it there with xz.</summary>
        public string Xz(string relativePath, byte[] content)
        {
            string plain = Write(relativePath.Substring(0, relativePath.Length - 3), content);
            Process xz = Process.Start(new ProcessStartInfo("xz", "\"" + plain + "\"") { UseShellExecute = false });
            xz.WaitForExit();
            Assert.Equal(0, xz.ExitCode);
            return this[relativePath];
        }

        /// <summary>Writes framework/arm/boot.oat and decodes it as MainForm does before any app.</summary>
        public void DecodeBootOat(params string[] locations)
        {
            Write("framework/arm/boot.oat", Oat(locations));
            Assert.True(FileOperations.CopyBootOat(new FileInfo(this["framework/arm/boot.oat"])));
            Assert.True(JarRunner.DecodeBootOat());
        }

        public static byte[] Entry(string archive, string name)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                if (entry == null) { return null; }
                var content = new MemoryStream();
                using (Stream stream = entry.Open()) { stream.CopyTo(content); }
                return content.ToArray();
            }
        }

        public static string[] Entries(string archive)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
            if (Directory.Exists(ToolPaths.WORKING_PATH)) { Directory.Delete(ToolPaths.WORKING_PATH, true); }
        }
    }
}

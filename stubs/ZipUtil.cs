// Stand-in for the zip plug-in: Unzip hands on to System.IO.Compression, overwriting files that
// are already there.
using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
    public static void Unzip(string zipFile, string folder)
    {
        using (var archive = ZipFile.OpenRead(zipFile))
        {
            foreach (var entry in archive.Entries)
            {
                var path = Path.Combine(folder, entry.FullName);
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, true);
            }
        }
    }
}

using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// Zip helpers for the config data files.
/// </summary>
public static class SharpZipUtil
{
    /// <summary>
    /// Packs every data file of BuildConfig.CONFIG_FOLDER into zipName in the StreamingAssets
    /// folder, replacing an older archive. Returns false when there is no config folder.
    /// </summary>
    public static bool ZipConfigs(string zipName)
    {
        string folder = BuildConfig.CONFIG_FOLDER;
        if (!Directory.Exists(folder))
        {
            Debug.LogError("ZipConfigs: no config folder " + folder);
            return false;
        }
        string zipPath = Path.Combine(Application.streamingAssetsPath, zipName);
        string[] files = Directory.GetFiles(folder);
        System.Array.Sort(files, System.StringComparer.Ordinal);
        using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipPath)))
        {
            zipStream.SetLevel(9);
            byte[] buffer = new byte[4096];
            foreach (string file in files)
            {
                if (Path.GetFullPath(file) == Path.GetFullPath(zipPath))
                {
                    continue;
                }
                ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                entry.DateTime = File.GetLastWriteTime(file);
                zipStream.PutNextEntry(entry);
                using (FileStream fs = File.OpenRead(file))
                {
                    int read;
                    while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        zipStream.Write(buffer, 0, read);
                    }
                }
            }
            zipStream.Finish();
        }
        return true;
    }
}

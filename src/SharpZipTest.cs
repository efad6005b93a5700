/*
 * Packs and unpacks zip archives with SharpZipLib. Start hands "config.zip" to
 * SharpZipUtil.ZipConfigs. ZipFiles compresses every top-level file in the streaming assets folder
 * into data.zip in that same folder and ignores any exception. UnZipFile extracts an archive entry
 * by entry into a target folder, using IsInsideDir to skip any entry whose path would land outside
 * it. It reports failure as false plus a message in err.
 */
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

public class SharpZipTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
        SharpZipUtil.ZipConfigs("config.zip");
	}
    
    public void ZipFiles()
    {
        try 
        {
            // Only files directly in the folder are listed, so subfolders are not packed.
            string[] allFiles = Directory.GetFiles(Application.streamingAssetsPath);
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(Application.streamingAssetsPath + "/data.zip")))
            {
                // Level 9 is the highest deflate compression on SharpZipLib's 0 to 9 scale.
                zipStream.SetLevel(9);                       
                byte[] buffer = new byte[4096];

                foreach(string file in allFiles)
                {
                    // The listing is taken before the archive is created, but a data.zip left from
                    // an earlier run is still in it. Skipping it keeps the archive from packing an
                    // old copy of itself.
                    if (string.Equals(Path.GetFileName(file), "data.zip", System.StringComparison.OrdinalIgnoreCase))
                        continue;
                    ZipEntry entry = new ZipEntry(Path.GetFileName(file));        
                    entry.DateTime = System.DateTime.Now;    
                    zipStream.PutNextEntry(entry);              

                    using(FileStream fs = File.OpenRead(file))
                    {      
                        int sourceBytes;                          
                        // The loop copies in 4096-byte chunks and stops after the read that
                        // returns 0 at end of file; that last write has length 0 and adds nothing.
                        do   
                        {     
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);      
                            zipStream.Write(buffer, 0, sourceBytes); 
                        } while (sourceBytes > 0);
                    }
                }

                // Finish writes the zip's closing directory records, which the archive needs to be
                // readable.
                zipStream.Finish();    
                zipStream.Close();                             
            }
        }
        catch(System.Exception)
        {
        }
    }

    /// <summary>
    /// 解压功能(解压压缩文件到指定目录)
    /// </summary>
    /// <param name="zipFilePath">待解压的文件</param>
    /// <param name="unZipDir">指定解压目标目录</param>
    /// <param name="err">错误信息</param>
    /// <returns>解压结果</returns>
    public bool UnZipFile(string zipFilePath, string unZipDir, out string err)
    {
        err = string.Empty;
        // Only the empty string is rejected here. A null path falls through to File.Exists, which
        // returns false for null.
        if (zipFilePath == string.Empty)
        {
            err = "压缩文件不能为空！";
            return false;
        }
        if (!File.Exists(zipFilePath))
        {
            err = "压缩文件不存在！";
            return false;
        }

        try
        {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                ZipEntry entry;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    // The entry name is resolved against unZipDir, and entries such as "../x.txt"
                    // that would leave it are skipped.
                    if (!IsInsideDir(unZipDir, Path.Combine(unZipDir, entry.Name)))
                        continue;
                    string directoryName = Path.GetDirectoryName(entry.Name);
                    string fileName = Path.GetFileName(entry.Name);
                    // Parent folders are created before the file is written. Directory-only
                    // entries have an empty file name, so they create folders and write nothing.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(Path.Combine(unZipDir, directoryName));
                    if (fileName != string.Empty)
                    {
                        using (FileStream unZipStream = File.Create(Path.Combine(unZipDir, entry.Name)))
                        {
                            int size = 2048;
							byte[] data = new byte[2048];
                            while (true)
                            {
                                // ZipInputStream.Read returns bytes of the current entry only and
                                // 0 at that entry's end, which ends this loop for each file.
                                size = zipStream.Read(data, 0, data.Length);
                                if (size > 0)
                                    unZipStream.Write(data, 0, size);
                                else
                                    break;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any I/O or format error ends extraction. Files already written stay on disk.
            err = ex.Message;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both paths go through GetFullPath, so ".." segments are resolved before comparing. The
    /// trailing separator stops a sibling such as "/out2" from matching root "/out". For example,
    /// with root "/data/out/", the path "/data/out/../evil" becomes "/data/evil" and returns false.
    /// An empty baseDir means the current directory, and the comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    private static bool IsInsideDir(string baseDir, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, System.StringComparison.Ordinal);
    }

	// Update is called once per frame
	void Update () {
	
	}
}

// Stand-in for the native photo picker / camera bridge (ImageImporter): there is no picker or camera
// here, so every request ends as cancelled: ImportCallback(false, "") is raised and nothing is
// uploaded.
using System;

public class ImageImporter
{
    private static readonly ImageImporter _instance = new ImageImporter();

    public static ImageImporter Instance
    {
        get { return _instance; }
    }

    /// <summary>Raised when a request ends: (an image was imported, its file path).</summary>
    public event Action<bool, string> ImportCallback;

    public void requestPickImage(int width, int height, string uploadUrl, string token)
    {
        Cancelled();
    }

    public void requestCaptureImage(int width, int height, string uploadUrl, string token)
    {
        Cancelled();
    }

    private void Cancelled()
    {
        Action<bool, string> callback = ImportCallback;
        if (callback != null)
        {
            callback(false, string.Empty);
        }
    }
}

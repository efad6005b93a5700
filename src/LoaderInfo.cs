using System;
using System.Collections;

/// <summary>
/// One HTTP call of a LoaderBatch: where it goes, what it posts and what came back. Infos come from
/// LoaderManager's pool (PopInfo) and go back to it with their batch, so a caller that keeps one
/// after its batch has finished must Clone it.
/// </summary>
public class LoaderInfo
{
    /// <summary>
    /// The key the result is found by: a server action "class:method", a state's own name such as
    /// "call init", or the local path of a downloaded file.
    /// </summary>
    public string Action { get; set; }

    public string URL { get; set; }

    /// <summary>
    /// The JSON body to post. Null means a plain GET, as for file downloads.
    /// </summary>
    public Hashtable PostData { get; set; }

    /// <summary>
    /// The caller's kind of call (RequestManager's request or loader); 0 for files and boot steps.
    /// </summary>
    public int Type { get; set; }

    /// <summary>
    /// Seconds one attempt may take before it counts as timed out; 0 or less uses LoaderManager's
    /// default.
    /// </summary>
    public int TimeOut { get; set; }

    /// <summary>
    /// Whether a failed or timed-out attempt is sent again (up to LoaderManager.MAX_RETRY times).
    /// </summary>
    public bool AutoRetry { get; set; }

    public bool BlockScreen { get; set; }

    /// <summary>
    /// Sends the body encrypted even when the manifest does not ask for it.
    /// </summary>
    public bool ForceEncrypt { get; set; }

    public Action<bool, object> OnCallback { get; set; }

    /// <summary>
    /// The reply body as received (still encrypted when Encrypted is set); null when the call
    /// failed.
    /// </summary>
    public byte[] ResData { get; set; }

    public string ErrorMsg { get; set; }

    /// <summary>
    /// Set when the last attempt ended because TimeOut passed without a reply.
    /// </summary>
    public bool IsTimeOut { get; set; }

    /// <summary>
    /// Whether the body went out encrypted; the server then answers encrypted too, which
    /// Encryptor.LoaderDecode undoes.
    /// </summary>
    public bool Encrypted { get; set; }

    public LoaderInfo Clone()
    {
        LoaderInfo copy = (LoaderInfo)MemberwiseClone();
        if (PostData != null)
        {
            copy.PostData = (Hashtable)PostData.Clone();
        }
        return copy;
    }

    /// <summary>
    /// Clears the info for reuse. TimeOut is kept on purpose: RequestManager only sets a timeout
    /// when the pooled info has none.
    /// </summary>
    public void Reset()
    {
        Action = null;
        URL = null;
        PostData = null;
        Type = 0;
        AutoRetry = false;
        BlockScreen = false;
        ForceEncrypt = false;
        OnCallback = null;
        ClearResult();
    }

    public void ClearResult()
    {
        ResData = null;
        ErrorMsg = null;
        IsTimeOut = false;
        Encrypted = false;
    }
}

using UI;

/// <summary>
/// The identity (phone) verification the server may ask of a player: once the loading screen is
/// gone, the verification screen opens if the account still has to be verified.
/// </summary>
public class OfflineVerificationPayload
{
    private static OfflineVerificationPayload _instance;
    private bool _shown;

    public static OfflineVerificationPayload Instance
    {
        get
        {
            if (_instance == null)
                _instance = new OfflineVerificationPayload();
            return _instance;
        }
    }

    /// <summary>Opens the verification screen once per session when verification is required.</summary>
    public void ShowVerification()
    {
        if (_shown || AccountManager.Instance.IsVerification())
            return;
        _shown = true;
        UIManager.inst.OpenDlg("VerificationDlg", null, true, true, true);
    }

    public void Dispose()
    {
        _shown = false;
    }
}

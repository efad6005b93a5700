using UI;

/// <summary>
/// The phone verification the server may ask of a player it holds suspect (the "suspect" record,
/// DB_OfflineVerification): once the loading screen is gone, the phone verification popup opens if
/// there is such a record for the player.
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

    /// <summary>Opens the phone verification popup once per session when the server asks for it.</summary>
    public void ShowVerification()
    {
        if (_shown || DB.DBManager.inst.DB_OfflineVerification.Get(PlayerData.inst.uid) == null)
            return;
        _shown = true;
        UIManager.inst.OpenPopup("PhoneVerificationPopup");
    }

    public void Dispose()
    {
        _shown = false;
    }
}

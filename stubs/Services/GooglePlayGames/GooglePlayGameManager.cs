// Stand-in for the Google Play Games wrapper (GooglePlayGameManager): Google Play Games is not on this
// machine, so its functions are off; the achievement report and the login-result request are accepted
// and do nothing.
public class GooglePlayGameManager
{
    private static readonly GooglePlayGameManager _instance = new GooglePlayGameManager();

    public static GooglePlayGameManager Instance
    {
        get { return _instance; }
    }

    public static bool FunctionEnabled
    {
        get { return false; }
    }

    public void ReportAllAchievement()
    {
    }

    public void IgnoreLoginResult()
    {
    }
}

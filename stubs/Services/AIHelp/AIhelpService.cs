// Stand-in for the AIHelp customer-support SDK wrapper (AIhelpService): setting it up and passing the
// player's data are accepted; there is no help desk to reach here.
public class AIhelpService
{
    private static readonly AIhelpService _instance = new AIhelpService();

    public static AIhelpService Instance
    {
        get { return _instance; }
    }

    public void Init(string appKey, string domain, string appId, string level, bool enabled)
    {
    }

    public void SetData(string userName, string userId, string nickName, string serverId, string language)
    {
    }
}

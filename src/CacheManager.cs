/// <summary>
/// Values kept for the session, dropped on restart (Dispose). The code base keeps none in it, so
/// there is nothing to drop.
/// </summary>
public class CacheManager
{
    private static CacheManager _instance;

    public static CacheManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new CacheManager();
            return _instance;
        }
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Reads the stats entry "iap_" + id and returns its count and mtime, or zeros when there is none;
/// id "42" reads "iap_42".
/// </summary>
public static class IAPStoreUtils
{
    public static void GetPurchaseStats(string id, out long count, out long date)
    {
        count = 0;
        date = 0;
        string statsID = "iap_" + id;
        DB.StatsData statsData = DB.DBManager.inst.DB_Stats.Get(statsID);
        if (statsData != null)
        {
            count = statsData.count;
            date = statsData.mtime;
        }
    }
}

/*
 * Holds one alliance row of the score ranking. Decode copies the fields from a reply entry and
 * then scales the score by a config ratio. Rank is not part of the entry; AllianceWarRankData sets
 * it.
 */
using System.Collections;
using DB;
public class AllianceWarRankItemData
{
    public long AllianceId;
    public int Rank;
    public string AllianceName = string.Empty;
    public long Kingdom;
    public long Score;
    public long AllianceSymbole;
    public string LeaderName = string.Empty;
    public string Language = string.Empty;
    public  long MemberCount;
    public  long MaxMemberCount;
    public  long Power;
    public  long Ore;
    public long Portrait;
    public void Decode(Hashtable data)
    {
        DatabaseTools.UpdateData(data, "alliance_id", ref AllianceId);
        DatabaseTools.UpdateData(data, "portrait", ref Portrait);
        DatabaseTools.UpdateData(data, "world_id", ref Kingdom);
        DatabaseTools.UpdateData(data, "name", ref AllianceName);
        DatabaseTools.UpdateData(data, "score", ref Score);
        DatabaseTools.UpdateData(data, "symbol_code", ref AllianceSymbole);
        DatabaseTools.UpdateData(data, "alliance_creator", ref LeaderName);
        DatabaseTools.UpdateData(data, "language", ref Language);
        DatabaseTools.UpdateData(data, "member_count", ref MemberCount);
        DatabaseTools.UpdateData(data, "member_max", ref MaxMemberCount);
        DatabaseTools.UpdateData(data, "power", ref Power);
        DatabaseTools.UpdateData(data, "ore", ref Ore);
        // The ratio key depends on whether the peakedness battle is open. The default of 1.0
        // leaves the score unchanged. The cast truncates toward zero: a score of 301 with a ratio
        // of 0.5 gives 150.
        string key = "alliance_warfare_score_per_ore";
        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            key = "anniversary_2_alliance_warfare_score_per_ore";
        }
        var proportion = ConfigManager.inst.DB_GameConfig.GetDoubleValue(key, 1.0);
        Score = (long)(Score * proportion);
    }
}

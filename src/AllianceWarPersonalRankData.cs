/*
 * Plain record for one row of an alliance war personal ranking, filled by Decode from a server
 * hashtable. The type is stored before the null check. A null table still tags the row with its
 * type and leaves every other field as it was.
 */
using System.Collections;

public class AllianceWarPersonalRankData
{
    public long uid;
    public long worldID;
    public string type;
    public string name;
    public long portrait;
    public string icon;
    public long lordTitle;
    public long power;
    public long rank;
    public long value;
    public long symbol;
    public string allianceTag;
    public string allianceName;

    /// <summary>
    /// Each field is read from its snake_case key, and the "symbol_code" entry fills symbol.
    /// </summary>
    public void Decode(string type, Hashtable ht)
    {
        this.type = type;
        if (ht == null)
            return;

        DB.DatabaseTools.UpdateData(ht, "uid", ref this.uid);
        DB.DatabaseTools.UpdateData(ht, "world_id", ref this.worldID);
        DB.DatabaseTools.UpdateData(ht, "name", ref this.name);
        DB.DatabaseTools.UpdateData(ht, "portrait", ref this.portrait);
        DB.DatabaseTools.UpdateData(ht, "icon", ref this.icon);
        DB.DatabaseTools.UpdateData(ht, "lord_title", ref this.lordTitle);
        DB.DatabaseTools.UpdateData(ht, "power", ref this.power);
        DB.DatabaseTools.UpdateData(ht, "rank", ref this.rank);
        DB.DatabaseTools.UpdateData(ht, "value", ref this.value);
        DB.DatabaseTools.UpdateData(ht, "symbol_code", ref this.symbol);
        DB.DatabaseTools.UpdateData(ht, "alliance_tag", ref this.allianceTag);
        DB.DatabaseTools.UpdateData(ht, "alliance_name", ref this.allianceName);
    }
}

/*
 * Holder for one alliance of a war group, filled by Decode. Two reply keys differ from their
 * fields: "alliance_name" fills name and "alliance_tag" fills acronym.
 */
using System.Collections;

/// <summary>
/// One alliance of an alliance-war group (current or history), as the alliance-war info reply
/// lists it.
/// </summary>
public class AllianceGroupData
{
    public long alliance_id;
    public string name = string.Empty;
    public string acronym = string.Empty;
    public int symbol_code;
    public int world_id;
    public long rank;
    public long score;
    public long ore;

    public void Decode(Hashtable source)
    {
        // A null source keeps all fields as they were.
        if (source == null)
            return;
        DB.DatabaseTools.UpdateData(source, "alliance_id", ref alliance_id);
        DB.DatabaseTools.UpdateData(source, "alliance_name", ref name);
        DB.DatabaseTools.UpdateData(source, "alliance_tag", ref acronym);
        DB.DatabaseTools.UpdateData(source, "symbol_code", ref symbol_code);
        DB.DatabaseTools.UpdateData(source, "world_id", ref world_id);
        DB.DatabaseTools.UpdateData(source, "score", ref score);
        DB.DatabaseTools.UpdateData(source, "ore", ref ore);
        DB.DatabaseTools.UpdateData(source, "rank", ref rank);
    }
}

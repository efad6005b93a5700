using System.Collections;
using DB;

/// <summary>
/// An alliance as the search and recommendation lists show it: id, name, tag, banner, language,
/// members and the creator's portrait and lord title.
/// </summary>
public class AllianceSearchItemData
{
    public long allianceID;
    public string name = string.Empty;
    public string tag = string.Empty;
    public long symbolCode;
    public string language = string.Empty;
    public long memberCount;
    public long memberLimit;
    public long power;
    public long level;
    public bool isPrivate;
    public long creatorPortrait;
    public long creatorLordTitleId;

    /// <summary>
    /// Reads {"alliance_id", "name", "acronym", "symbol_code", "language", "member_count",
    /// "member_max", "power", "level", "is_private", "creator_portrait", "creator_lord_title"};
    /// missing keys keep their values.
    /// </summary>
    public bool Decode(object orgData)
    {
        Hashtable data = orgData as Hashtable;
        if (data == null)
        {
            return false;
        }
        bool changed = false;
        changed |= DatabaseTools.UpdateData(data, "alliance_id", ref allianceID);
        changed |= DatabaseTools.UpdateData(data, "name", ref name);
        changed |= DatabaseTools.UpdateData(data, "acronym", ref tag);
        changed |= DatabaseTools.UpdateData(data, "symbol_code", ref symbolCode);
        changed |= DatabaseTools.UpdateData(data, "language", ref language);
        changed |= DatabaseTools.UpdateData(data, "member_count", ref memberCount);
        changed |= DatabaseTools.UpdateData(data, "member_max", ref memberLimit);
        changed |= DatabaseTools.UpdateData(data, "power", ref power);
        changed |= DatabaseTools.UpdateData(data, "level", ref level);
        changed |= DatabaseTools.UpdateData(data, "is_private", ref isPrivate);
        changed |= DatabaseTools.UpdateData(data, "creator_portrait", ref creatorPortrait);
        changed |= DatabaseTools.UpdateData(data, "creator_lord_title", ref creatorLordTitleId);
        return changed;
    }
}

using System.Collections;
using DB;

/// <summary>
/// One member's score in an alliance event ranking: the member, the score and the place the list
/// gives it.
/// </summary>
public class AlliancePlayerScoreData
{
    public long Uid;
    public string Name = string.Empty;
    public long Score;
    public int Rank;

    /// <summary>
    /// Reads {"uid", "name", "score"}; an entry without a uid or a name is not valid.
    /// </summary>
    public bool Decode(object orgData)
    {
        Hashtable data = orgData as Hashtable;
        if (data == null)
        {
            return false;
        }
        DatabaseTools.UpdateData(data, "uid", ref Uid);
        DatabaseTools.UpdateData(data, "name", ref Name);
        DatabaseTools.UpdateData(data, "score", ref Score);
        return Uid != 0 || !string.IsNullOrEmpty(Name);
    }
}

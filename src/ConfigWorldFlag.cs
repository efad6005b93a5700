/*
 * Loads the world flag table into a string-keyed and an internal-id-keyed dictionary, plus a list
 * of every flag sorted by its Sort value. ServerStoredId turns the string id into the number that
 * selects the flag's icon path.
 */
using System.Collections;
using System.Collections.Generic;

public class WorldFlagInfo
{
    public const string IMAGE_ROOT_PATH = "Texture/GvEBossIcon/";

    public long internalId;

    /// <summary>
    /// FlagID
    /// </summary>
    [ConfigAttribute(Name = "id")]
    public string ID;

    /// <summary>
    /// Sort is read from the platform column, and BuildDB orders the flag list by it in ascending
    /// order.
    /// </summary>
    [ConfigAttribute(Name = "platform")]
    public int Sort;

    /// <summary>
    /// ID "12" gives 12. An id that does not parse as an int gives 0, because TryParse leaves
    /// result at 0 on failure.
    /// </summary>
    public int ServerStoredId
    {
        get
        {
            int result = 0;
            int.TryParse(ID, out result);
            return result;
        }
    }

    public string SpriteName
    {
        get { return Utils.GetFlagIconPath(ServerStoredId); }
    }
}

public class ConfigWorldFlag
{
    private Dictionary<string, WorldFlagInfo> _WorldFlagByUniqueId;
    private Dictionary<long, WorldFlagInfo> _WorldFlagByInternalId;
    private List<WorldFlagInfo> _AllWorldFlagInfo;


    protected int SortByOrderFunc(WorldFlagInfo a, WorldFlagInfo b)
    {
        return a.Sort.CompareTo(b.Sort);
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<WorldFlagInfo, string>(res as Hashtable, "ID", out _WorldFlagByUniqueId, out _WorldFlagByInternalId); ;
        _AllWorldFlagInfo = new List<WorldFlagInfo>();
        using (var iter = _WorldFlagByUniqueId.GetEnumerator())
        {
            while (iter.MoveNext())
            {
                _AllWorldFlagInfo.Add(iter.Current.Value);
            }
        }
        _AllWorldFlagInfo.Sort(SortByOrderFunc);

    }


    public WorldFlagInfo GetData(long internalId)
    {
        WorldFlagInfo data = null;
        _WorldFlagByInternalId.TryGetValue(internalId, out data);
        return data;
    }

    public WorldFlagInfo GetData(string id)
    {
        WorldFlagInfo data = null;
        _WorldFlagByUniqueId.TryGetValue(id, out data);
        return data;
    }

    /// <summary>
    /// Returns the stored list itself, so a caller's changes show up in later calls; it returns
    /// null after Clear.
    /// </summary>
    public List<WorldFlagInfo> GetAllWorldFlagInfo()
    {
        return _AllWorldFlagInfo;
    }

    public void Clear()
    {
        if (_WorldFlagByUniqueId != null)
        {
            _WorldFlagByUniqueId.Clear();
            _WorldFlagByUniqueId = null;
        }

        if (_WorldFlagByInternalId != null)
        {
            _WorldFlagByInternalId.Clear();
            _WorldFlagByInternalId = null;
        }
        if (_AllWorldFlagInfo != null)
        {
            _AllWorldFlagInfo.Clear();
            _AllWorldFlagInfo = null;
        }
    }
}

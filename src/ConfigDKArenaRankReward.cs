/*
 * Holds the arena rank reward rows parsed from a Hashtable, indexed two ways: datas by the string
 * "ID" column and dicByUniqueId by the long internal id. BuildDB must run before the lookups,
 * which read these maps directly, and Clear empties and drops both maps. GetTotals derives a list
 * from dicByUniqueId sorted by internalId and keeps it for later calls.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDKArenaRankReward {
    ///<summary>get:Key value:long value:DKArenaRankReward</summary>
    public Dictionary<string, DKArenaRankReward> datas;
    private Dictionary<long, DKArenaRankReward> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    private List<DKArenaRankReward> _list = new List<DKArenaRankReward>();
    /// <summary>
    /// Fills _list only while it is empty, so every later call returns the same list object built
    /// on the first call that found rows.
    /// </summary>
    public List<DKArenaRankReward> GetTotals() {
        if( _list.Count > 0 ) {
            return _list;
        }

        foreach( var item in dicByUniqueId.Values ) {
            _list.Add( item );
        }

        _list.Sort( new System.Comparison<DKArenaRankReward>( Compare ) );
        return _list;
    }
    private int Compare( DKArenaRankReward a, DKArenaRankReward b ) {
        // Orders rows by ascending internalId, so the list follows internal id order rather than
        // the string ID.
        return a.internalId.CompareTo( b.internalId );
    }
    public void BuildDB( object res ) {

        parse.Parse<DKArenaRankReward, string>( res as Hashtable, "ID", out datas, out dicByUniqueId );

    }

    public void Clear() {
        if( datas != null )
            datas.Clear();
        datas = null;
        if( dicByUniqueId != null )
            dicByUniqueId.Clear();
        dicByUniqueId = null;
    }

    /// <summary>
    /// if the id exist.
    /// </summary>
    public bool Contains( long internalId ) {
        return dicByUniqueId.ContainsKey( internalId );
    }

    /// <summary>
    /// if the id exist.
    /// </summary>
    public bool Contains( string id ) {
        return datas.ContainsKey( id );
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's index.</param>
    /// <returns>the excel's data</returns>
    public DKArenaRankReward GetItem( long internalId ) {
        // The long overload returns null when the map is null or lacks the key; the string
        // overload below checks only the key.
        if( dicByUniqueId != null && dicByUniqueId.ContainsKey( internalId ) ) return dicByUniqueId[ internalId ];
        return null;
    }
    public DKArenaRankReward GetItem( string id ) {
        if( datas.ContainsKey( id ) ) return datas[ id ];
        return null;
    }
}

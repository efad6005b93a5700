/*
 * Holds the arena title rows, parsed from a Hashtable into maps by string ID and by long internal
 * id, plus _dataList ordered by ScoreMin. BuildDB fills all three. GetTotals rebuilds _dataList
 * for display with unclaimed titles ahead of claimed ones, asking the arena data store about each
 * ID. GetTitleRewardByScore and GetTitleImage re-sort that same shared list by ScoreMin and pick
 * the first row whose ScoreMax covers a score. BuildDB must run first, since every method reads
 * these fields.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDKArenaTitleReward {
    private Dictionary<string, DKArenaTitleReward> _dataByID;
    private Dictionary<long, DKArenaTitleReward> _dataByInternalID;
    private List<DKArenaTitleReward> _dataList;
    private ConfigParse _parse = new ConfigParse();
    public void BuildDB( object res ) {
        _parse.Parse<DKArenaTitleReward, string>( res as Hashtable, "ID", out _dataByID, out _dataByInternalID );
        _dataList = new List<DKArenaTitleReward>();
        foreach( var item in _dataByID ) {
            _dataList.Add( item.Value );
        }
        _dataList.Sort( new System.Comparison<DKArenaTitleReward>( Compare ) );
    }
    /// <summary>
    /// Builds a fresh list on each call and stores it in _dataList too: unclaimed titles sorted by
    /// ScoreMin, then claimed ones sorted by ScoreMin, e.g. claimed {0-99} and unclaimed {100-199,
    /// 200-299} give the order 100, 200, 0.
    /// </summary>
    public List<DKArenaTitleReward> GetTotals() {
        _dataList = new List<DKArenaTitleReward>();
        var temp = _dataByID.GetEnumerator();
        var temp1 = new List<DKArenaTitleReward>();
        while( temp.MoveNext() ) {
            bool isClaim = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData().IsClaim( temp.Current.Key );
            if( !isClaim ) {
                _dataList.Add( temp.Current.Value );
            } else {
                temp1.Add( temp.Current.Value );
            }
        }
        _dataList.Sort( new System.Comparison<DKArenaTitleReward>( Compare ) );
        temp1.Sort( new System.Comparison<DKArenaTitleReward>( Compare ) );
        for( var i = 0; i < temp1.Count; i++ ) {
            _dataList.Add( temp1[ i ] );
        }
        return _dataList;
    }
    private int Compare( DKArenaTitleReward a, DKArenaTitleReward b ) {
        return a.ScoreMin.CompareTo( b.ScoreMin );
    }
    public DKArenaTitleReward GetTitleRewardByScore( long score ) {
        // Sorting again is needed because GetTotals may have left _dataList grouped by claim
        // state; this also reorders the list object a GetTotals caller holds.
        _dataList.Sort( new System.Comparison<DKArenaTitleReward>( Compare ) );
        // Only ScoreMax is tested, against rows in ascending ScoreMin: with bands 0-99 and
        // 100-199, score 150 skips the first and returns the second; a score above every ScoreMax
        // gives null.
        for( int i = 0; i < _dataList.Count; i++ ) {
            if( score <= _dataList[ i ].ScoreMax ) {
                return _dataList[ i ];
            }
        }
        return null;

    }
    public string GetTitleImage( long score ) {
        var temp = GetTitleRewardByScore( score );
        if( temp != null ) {
            return temp.ImagePath;
        }
        // No matching title yields an empty string rather than a path.
        return string.Empty;
    }

    public void Clear() {
        if( _dataByID != null )
            _dataByID.Clear();
        _dataByID = null;
        if( _dataByInternalID != null )
            _dataByInternalID.Clear();
        _dataByInternalID = null;
    }

    /// <summary>
    /// if the id exist.
    /// </summary>
    public bool Contains( long internalId ) {
        return _dataByInternalID.ContainsKey( internalId );
    }

    /// <summary>
    /// if the id exist.
    /// </summary>
    public bool Contains( string id ) {
        return _dataByID.ContainsKey( id );
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's index.</param>
    /// <returns>the excel's data</returns>
    public DKArenaTitleReward GetItem( long internalId ) {
        if( _dataByInternalID != null && _dataByInternalID.ContainsKey( internalId ) ) return _dataByInternalID[ internalId ];
        return null;
    }
    public DKArenaTitleReward GetItem( string id ) {
        if( _dataByID.ContainsKey( id ) ) return _dataByID[ id ];
        return null;
    }
}

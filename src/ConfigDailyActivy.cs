/*
 * Keeps three daily-activity tables, each filled by its own BuildDB_ method through a separate
 * ConfigParse: activities by id, reward tiers as a list sorted by required score, and reward
 * factors by stronghold level. Loading the reward tiers also records the top required score as
 * MaxPoint and gives each tier its Ratio to that top. The level lookups use the stronghold level
 * from CityManager; the other getters read the stored collections, so the matching BuildDB_ method
 * must have run first.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDailyActivy {
    private Dictionary<long, DailyActivyInfo> dailyActivies;
    private List<DailyActiveRewardInfo> dailyActivyRewardList;
    private Dictionary<long, DailyRewardFactor> dailyRewardFactors;
    private Dictionary<long, DailyRewardFactor> levle2dailyRewardFactors;
    private int _maxPoint;
    private ConfigParse parse = new ConfigParse();
    private ConfigParse parse1 = new ConfigParse();
    private ConfigParse parse2 = new ConfigParse();
    public void BuildDB_DailyActivyInfo( object res ) {
        parse.Parse<DailyActivyInfo>( res as Hashtable, out dailyActivies );
    }
    public void BuildDB_DailyActiveRewardInfo( object res ) {
        parse1.Parse<DailyActiveRewardInfo>( res as Hashtable, out dailyActivyRewardList );
        // Sorting by RequrieScore ascending puts the highest requirement last, which the next line
        // takes as the maximum.
        dailyActivyRewardList.Sort( new System.Comparison<DailyActiveRewardInfo>( CompareFunc ) );
        if( dailyActivyRewardList.Count > 0 ) {
            var maxPoint = dailyActivyRewardList[ dailyActivyRewardList.Count - 1 ].RequrieScore;
            _maxPoint = maxPoint;
            for( int i = 0; i < dailyActivyRewardList.Count; i++ ) {
                var item = dailyActivyRewardList[ i ];
                // Float division: scores 20, 50 and 100 give ratios 0.2, 0.5 and 1.0, and a zero
                // maximum gives non-finite ratios rather than an exception. An empty table skips
                // this block and leaves _maxPoint as it was.
                item.Ratio = item.RequrieScore / ( float )maxPoint;
            }
        }
    }
    public int MaxPoint {
        get {
            return _maxPoint;
        }
    }
    private int CompareFunc( DailyActiveRewardInfo a, DailyActiveRewardInfo b ) {
        return a.RequrieScore.CompareTo( b.RequrieScore );
    }
    public void BuildDB_DailyRewardFactor( object res ) {
        // The first out map is keyed on the StrongholdLevel column and backs both level lookups
        // below.
        parse2.Parse<DailyRewardFactor, long>( res as Hashtable, "StrongholdLevel", out levle2dailyRewardFactors, out dailyRewardFactors );
    }
    public DailyActiveRewardInfo GetDailyActiveRewardInfo( long id ) {
        // Linear scan by internalId; null when no tier matches.
        for( int i = 0; i < dailyActivyRewardList.Count; i++ ) {
            if( dailyActivyRewardList[ i ].internalId == id ) {
                return dailyActivyRewardList[ i ];
            }
        }
        return null;
    }
    public DailyRewardFactor GetCurrentRewardFactor() {
        // Returns null when the table has no row for the stronghold's current level.
        long level = CityManager.inst.mStronghold.mLevel;
        DailyRewardFactor daily = null;
        if( levle2dailyRewardFactors.ContainsKey( level ) ) {
            daily = levle2dailyRewardFactors[ level ];
        }
        return daily;
    }
    public DailyRewardFactor GetDailyRewardFactorWithLevel( long level ) {
        DailyRewardFactor daily = null;
        // Same result as a keyed lookup on levle2dailyRewardFactors, found by scanning; null if
        // the level is absent.
        foreach( var item in levle2dailyRewardFactors ) {
            if( item.Key == level ) {
                daily = item.Value;
                break;
            }
        }
        return daily;
    }
    public List<DailyActiveRewardInfo> GetTotalRewardList() {
        // Returns the stored sorted list itself, not a copy.
        return dailyActivyRewardList;
    }
    public List<DailyActivyInfo> GetTotalActivyInfos() {
        // A new list on each call, in the dictionary's enumeration order.
        List<DailyActivyInfo> list = new List<DailyActivyInfo>();
        foreach( var item in dailyActivies ) {
            list.Add( item.Value );
        }
        return list;
    }
    public DailyActivyInfo GetDailyActivyInfo( long id ) {
        if( dailyActivies.ContainsKey( id ) ) {
            return dailyActivies[ id ];
        } else {
            return null;
        }
    }

    public void Clear() {
        if( dailyActivies != null )
            dailyActivies.Clear();
        if( dailyActivyRewardList != null )
            dailyActivyRewardList.Clear();
        if( dailyRewardFactors != null )
            dailyRewardFactors.Clear();
    }
}

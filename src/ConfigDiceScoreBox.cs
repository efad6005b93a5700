using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDiceScoreBox {
    ///<summary>get:Key value:long value:DiceScoreBoxInfo</summary>
    private Dictionary<string, DiceScoreBoxInfo> _datas;
    private Dictionary<long, DiceScoreBoxInfo> _dicByUniqueId;

    private List<DiceScoreBoxInfo> _diceScoreBoxInfoList = new List<DiceScoreBoxInfo>();
    public List<DiceScoreBoxInfo> DiceScoreBoxList {
        get {
            return _diceScoreBoxInfoList;
        }
    }

    /// <summary>
    /// Appends without clearing, so building twice duplicates rows.
    /// </summary>
    public void BuildDB( object res ) {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DiceScoreBoxInfo, string>( res as Hashtable, "id", out _datas, out _dicByUniqueId );

        foreach( var item in _datas.Values ) {
            if( item == null ) {
                continue;
            }
            if( string.IsNullOrEmpty( item.id ) ) {
                continue;
            }
            _diceScoreBoxInfoList.Add( item );
        }
        // Sorted by level so boxes show in ascending tier; equal levels keep no fixed order.
        _diceScoreBoxInfoList.Sort( ( DiceScoreBoxInfo a, DiceScoreBoxInfo b ) => { return a.level.CompareTo( b.level ); } );
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's interalId.</param>
    /// <returns>the excel's data</returns>
    public DiceScoreBoxInfo Get( long interalId ) {
        if( _dicByUniqueId.ContainsKey( interalId ) ) {
            return _dicByUniqueId[ interalId ];
        }
        return null;
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's index.</param>
    /// <returns>the excel's data</returns>
    public DiceScoreBoxInfo Get( string id ) {
        if( _datas.ContainsKey( id ) ) {
            return _datas[ id ];
        }
        return null;
    }
}

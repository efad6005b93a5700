using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDiceMain {
    ///<summary>get:Key value:long value:DiceMainInfo</summary>
    private Dictionary<string, DiceMainInfo> _datas;
    private Dictionary<long, DiceMainInfo> _dicByUniqueId;

    private List<DiceMainInfo> _diceMainInfoList = new List<DiceMainInfo>();

    /// <summary>
    /// Appends without clearing, so building twice duplicates rows; rows with empty ids are left
    /// out of the list.
    /// </summary>
    public void BuildDB( object res ) {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DiceMainInfo, string>( res as Hashtable, "id", out _datas, out _dicByUniqueId );

        foreach( var item in _datas.Values ) {
            if( item == null ) {
                continue;
            }
            if( string.IsNullOrEmpty( item.id ) ) {
                continue;
            }
            _diceMainInfoList.Add( item );
        }
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's interalId.</param>
    /// <returns>the excel's data</returns>
    public DiceMainInfo Get( long interalId ) {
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
    public DiceMainInfo Get( string id ) {
        if( _datas.ContainsKey( id ) ) {
            return _datas[ id ];
        }
        return null;
    }

    /// <summary>
    /// Returned in map enumeration order; no sort is applied.
    /// </summary>
    public List<DiceMainInfo> GetDiceMainList() {
        return _diceMainInfoList;
    }
}

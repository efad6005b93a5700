using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDiceGroup {
    ///<summary>get:Key value:long value:DiceGroupInfo</summary>
    private Dictionary<string, DiceGroupInfo> _datas;
    private Dictionary<long, DiceGroupInfo> _dicByUniqueId;

    private List<DiceGroupInfo> _diceGroupInfoList = new List<DiceGroupInfo>();

    /// <summary>
    /// Appends without clearing, so building twice duplicates every row in the list.
    /// </summary>
    public void BuildDB( object res ) {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DiceGroupInfo, string>( res as Hashtable, "id", out _datas, out _dicByUniqueId );

        foreach( var item in _datas.Values ) {
            if( item == null ) {
                continue;
            }
            // Rows with an empty id are kept in the maps but left out of the list.
            if( string.IsNullOrEmpty( item.id ) ) {
                continue;
            }
            _diceGroupInfoList.Add( item );
        }
    }

    /// <summary>
    /// get the excel's data with the id.
    /// </summary>
    /// <param name="id">the excel's interalId.</param>
    /// <returns>the excel's data</returns>
    public DiceGroupInfo Get( long interalId ) {
        // Throws if BuildDB has not run.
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
    public DiceGroupInfo Get( string id ) {
        if( _datas.ContainsKey( id ) ) {
            return _datas[ id ];
        }
        return null;
    }

    public List<DiceGroupInfo> GetDiceGroupList() {
        return _diceGroupInfoList;
    }
}

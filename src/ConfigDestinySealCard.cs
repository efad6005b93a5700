/*
 * Stores the seal card table by string ID and by internal id, and answers how many cards a given
 * step costs.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDestinySealCard {
    ///<summary>get:Key value:long value:DestinySealCardInfo</summary>
    private Dictionary<string, DestinySealCardInfo> datas;
    private Dictionary<long, DestinySealCardInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// pre load the excel's file data.
    /// </summary>
    public void BuildDB( object res ) {
        parse.Parse<DestinySealCardInfo, string>( res as Hashtable, "ID", out datas, out dicByUniqueId );
    }
    public DestinySealCardInfo GetInfo( long internalID ) {
        DestinySealCardInfo data = null;
        // TryGetValue leaves data null for an unknown id.
        dicByUniqueId.TryGetValue( internalID, out data );
        return data;
    }
    public long GetCardNumByStep( long step ) {
        // Step is cast to int and clamped to 1..9, so 0 becomes 1 and 12 becomes 9; the first row
        // with that Step supplies CardNum, and 0 is returned if no row has it.
        step = UnityEngine.Mathf.Clamp( ( int )step, 1, 9 );
        foreach( var tempData in datas.Values ) {
            if( tempData.Step == step ) {
                return tempData.CardNum;
            }
        }
        return 0;
    }
}

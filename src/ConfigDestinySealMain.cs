/*
 * Stores seal prize rows by ID and internal id and can list the rows for one group and rank.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDestinySealMain {
    ///<summary>get:Key value:long value:DestinySealMainInfo</summary>
    private Dictionary<string, DestinySealMainInfo> datas;
    private Dictionary<long, DestinySealMainInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB( object res ) {
        parse.Parse<DestinySealMainInfo, string>( res as Hashtable, "ID", out datas, out dicByUniqueId );
    }
    public DestinySealMainInfo GetInfo( long internalID ) {
        DestinySealMainInfo data = null;
        dicByUniqueId.TryGetValue( internalID, out data );
        return data;
    }
    /// <summary>
    /// Scans every row, keeps those matching both GroupID and Rank, and returns them in a new list
    /// ascending by internalId; no match gives an empty list.
    /// </summary>
    public List<DestinySealMainInfo> GetInfoListByRank( long groupID, long rank ) {
        List<DestinySealMainInfo> tempInfoList = new List<DestinySealMainInfo>();
        foreach( var tempData in datas.Values ) {
            if( tempData.GroupID == groupID && tempData.Rank == rank ) {
                tempInfoList.Add( tempData );
            }
        }
        tempInfoList.Sort(
            ( DestinySealMainInfo infoA, DestinySealMainInfo infoB ) => {
                // The sign of the difference orders the pair: ids 7 and 3 give 4, placing 3 first.
                return ( int )( infoA.internalId - infoB.internalId );
            }
        );
        return tempInfoList;
    }
}

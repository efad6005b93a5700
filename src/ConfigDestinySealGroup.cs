/*
 * Loads the seal group table and, right after parsing, copies each row's numbered rank_*_max and
 * spend_number_* fields into its RankMaxList and SpendNumberList arrays. GetMaxByRank and
 * GetSpendNum on the rows read only those arrays, so they return zeros for rows not passed through
 * BuildDB. GetInfo returns a row by internal id, or null.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// config data manager class.
/// </summary>
public class ConfigDestinySealGroup {
    ///<summary>get:Key value:long value:DestinySealGroupInfo</summary>
    private Dictionary<string, DestinySealGroupInfo> datas;
    private Dictionary<long, DestinySealGroupInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    public void BuildDB( object res ) {
        parse.Parse<DestinySealGroupInfo, string>( res as Hashtable, "ID", out datas, out dicByUniqueId );
        // The fixed indices 0..2 and 0..8 match the array lengths 3 and 9 set in
        // DestinySealGroupInfo; adding a numbered column means growing the array as well.
        foreach( var tempData in dicByUniqueId.Values ) {
            tempData.RankMaxList[ 0 ] = tempData.rank_1_max;
            tempData.RankMaxList[ 1 ] = tempData.rank_2_max;
            tempData.RankMaxList[ 2 ] = tempData.rank_3_max;
            tempData.SpendNumberList[ 0 ] = tempData.spend_number_1;
            tempData.SpendNumberList[ 1 ] = tempData.spend_number_2;
            tempData.SpendNumberList[ 2 ] = tempData.spend_number_3;
            tempData.SpendNumberList[ 3 ] = tempData.spend_number_4;
            tempData.SpendNumberList[ 4 ] = tempData.spend_number_5;
            tempData.SpendNumberList[ 5 ] = tempData.spend_number_6;
            tempData.SpendNumberList[ 6 ] = tempData.spend_number_7;
            tempData.SpendNumberList[ 7 ] = tempData.spend_number_8;
            tempData.SpendNumberList[ 8 ] = tempData.spend_number_9;
        }
    }
    public DestinySealGroupInfo GetInfo( long internalID ) {
        DestinySealGroupInfo data = null;
        dicByUniqueId.TryGetValue( internalID, out data );
        return data;
    }
}

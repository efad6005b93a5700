/*
 * Describes a reward tier mapped from the columns "id" and "active_score" and a custom-parsed
 * "Rewards" column. GetRewardData turns its reward list into an item-to-count map for
 * NormalChestRewardManifestPopup.
 */
using System.Collections.Generic;

public class GloryCallbackActiveRewardInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "active_score")]
    public long ActiveScore;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;
    /// <summary>
    /// Builds a new map on each call, summing values per internal id and skipping non-positive
    /// values. For example, the pairs (5,2), (5,3) and (7,0) give {5:5}. Each internal id is cast
    /// to int before it is used as a key.
    /// </summary>
    public NormalChestRewardManifestPopup.ChestRewardData GetRewardData()
    {
        var ret = new NormalChestRewardManifestPopup.ChestRewardData();
        var map = new Dictionary<int, int>();
        var dropList = rewards.GetRewards();
        for(int i = 0; i < dropList.Count; i++)
        {
            var pair = dropList[i];
            if (pair.value <= 0)
            {
                continue;
            } 

            int internalID = (int)pair.internalID;
            
            if (!map.ContainsKey(internalID))
            {
                map.Add(internalID, pair.value);
            }
            else
            {
                map[internalID] += pair.value;
            }
        }
        ret.items = map;
        return ret;
    }
}

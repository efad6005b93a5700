using System.Collections;

/// <summary>
/// After a wonder chip item (the king's lineage) is used: the kingdom's wonder data is reloaded,
/// so the flags and capacity it changes show at once.
/// </summary>
public class ItemWonderChipUseJob : IItemUseExtraJob
{
    public void Execute()
    {
        if (PlayerData.inst == null || PlayerData.inst.playerCityData == null)
        {
            return;
        }
        Hashtable postData = new Hashtable();
        postData["kingdom_id"] = PlayerData.inst.playerCityData.cityLocation.K;
        RequestManager.inst.SendRequest("wonder:loadWonderData", postData, (ret, data) =>
        {
            Hashtable reply = data as Hashtable;
            if (ret && reply != null)
            {
                WonderFlagManager.Instance.Parse(reply);
            }
        }, false);
    }
}

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Dice event state ("casino:getCrapsInfo"), loaded when the game starts, and the reward fly-in
/// effect many reward screens use (item icons flying to the bag).
/// </summary>
public class DicePayload
{
    private static DicePayload _instance;

    public static DicePayload Instance
    {
        get
        {
            if (_instance == null)
                _instance = new DicePayload();
            return _instance;
        }
    }

    private Hashtable _crapsInfo;

    public Hashtable CrapsInfo
    {
        get { return _crapsInfo; }
    }

    public void Initialize()
    {
        RequestManager.inst.SendLoader("casino:getCrapsInfo", null, (ret, data) =>
        {
            if (ret)
                _crapsInfo = data as Hashtable;
        }, true, false);
    }

    public void Dispose()
    {
        _crapsInfo = null;
    }

    /// <summary>
    /// Flies the given items (id and amount) to the bag.
    /// </summary>
    public void ShowCollectEffect(List<Item2RewardInfo.Data> items)
    {
        if (items == null || items.Count == 0)
            return;
        RewardsCollectionAnimator.Instance.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(items[i].itemid);
            if (info == null || items[i].count <= 0)
                continue;
            RewardsCollectionAnimator.Instance.items.Add(RewardsCollectionAnimator.Instance.GetIRID(info.ImagePath, (int)items[i].count));
        }
        RewardsCollectionAnimator.Instance.CollectItems(true);
    }

    public void ShowCollectEffect(long itemId, int count)
    {
        List<Item2RewardInfo.Data> items = new List<Item2RewardInfo.Data>();
        Item2RewardInfo.Data data = new Item2RewardInfo.Data();
        data.itemid = itemId;
        data.count = count;
        items.Add(data);
        ShowCollectEffect(items);
    }
}

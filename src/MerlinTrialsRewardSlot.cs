/*
 * A single reward cell. SetData shows the count and either the Merlin coin icon or the item's icon
 * with its quality-coloured name. Press shows a delayed tip, release stops it, and click shows it
 * at once. Coin cells use a custom tip built from the payload's coin name, description and image,
 * while item cells use the standard item tip.
 */
using UnityEngine;

public class MerlinTrialsRewardSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _itemName;
    [SerializeField]
    private UILabel _itemCount;

    private long _itemId;
    private int _count;
    private bool _isCoin;

    public void SetData(long itemId, int count, bool isCoin = false)
    {
        _itemId = itemId;
        _count = count;
        _isCoin = isCoin;
        // Unity's object test skips the count when no label is assigned.
        if (_itemCount)
        {
            _itemCount.text = count.ToString();
        }
        if (isCoin)
        {
            _itemIcon.SetData(MerlinTrialsPayload.Instance.MerlinCoinImagePath, string.Empty);
        }
        else
        {
            _itemIcon.SetData(itemId, string.Empty, true);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            // An unknown item or an unassigned name label leaves the name text untouched.
            if (itemInfo != null && _itemName != null)
            {
                _itemName.text = itemInfo.LocName;
                EquipmentManager.Instance.ConfigQualityLabelWithColor(_itemName, itemInfo.Quality);
            }
        }
    }

    #region widgets callback

    public void OnItemPress()
    {
        if(_isCoin)
        {
            Utils.DelayShowCustomTip(new ItemTipCustomInfo.ItemTipData(string.Empty, MerlinTrialsPayload.Instance.MerlinCoinName, MerlinTrialsPayload.Instance.MerlinCoinDescription, MerlinTrialsPayload.Instance.MerlinCoinImagePath), transform);
        }
        else
        {
            Utils.DelayShowTip(_itemId, transform);
        }
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        if (_isCoin)
        {
            Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty, MerlinTrialsPayload.Instance.MerlinCoinName, MerlinTrialsPayload.Instance.MerlinCoinDescription, MerlinTrialsPayload.Instance.MerlinCoinImagePath), transform);
        }
        else
        {
            Utils.ShowItemTip(_itemId, transform);
        }
    }

    #endregion
}

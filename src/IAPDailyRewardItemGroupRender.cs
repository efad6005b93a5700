/*
 * Builds one row of reward items. It clones the hidden template under the grid for each reward
 * pair and links each clone to the given scroll view. Release frees the items' textures and
 * destroys the clones.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>A row of reward items of a daily recharge tier, one IAPDailyRewardItemRender each.</summary>
public class IAPDailyRewardItemGroupRender : MonoBehaviour
{
    public UIGrid grid;
    public IAPDailyRewardItemRender itemTemplate;

    private readonly List<IAPDailyRewardItemRender> _items = new List<IAPDailyRewardItemRender>();

    public void SeedData(List<Reward.RewardsValuePair> rewards, UIScrollView scrollView)
    {
        // Earlier clones are released first, so calling SeedData again replaces the row instead of
        // adding to it. A null template, grid or list leaves the row empty.
        Release();
        if (itemTemplate == null || grid == null || rewards == null)
            return;
        itemTemplate.gameObject.SetActive(false);
        foreach (Reward.RewardsValuePair pair in rewards)
        {
            IAPDailyRewardItemRender item = Utils.DuplicateGOB(itemTemplate.gameObject, grid.transform).GetComponent<IAPDailyRewardItemRender>();
            item.SetData(ConfigManager.inst.DB_Items.GetItem(pair.internalID), pair.value);
            UIDragScrollView drag = item.GetComponent<UIDragScrollView>();
            // The scroll view is handed to each clone so that dragging on an item scrolls the
            // surrounding list.
            if (drag != null)
                drag.scrollView = scrollView;
            _items.Add(item);
        }
        grid.Reposition();
    }

    public void Release()
    {
        foreach (IAPDailyRewardItemRender item in _items)
        {
            // Clones already destroyed elsewhere compare equal to null and are skipped.
            if (item == null)
                continue;
            item.Release();
            Destroy(item.gameObject);
        }
        _items.Clear();
    }
}

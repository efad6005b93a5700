/*
 * Builds one reward row: the rank band text, plus one icon per reward cloned from a template into
 * the grid. SetData always clears the previous icons first, so a row can be reused for another
 * band. Clear disposes and destroys only the icons it made and leaves the template.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One rank-band row of the pit and kingdom boss reward lists: the rank range and the reward item
/// icons of that band.
/// </summary>
public class PitRewardItem : MonoBehaviour
{
    public UILabel rankLabel;
    public UIGrid grid;
    public Icon iconTemplate;

    private List<Icon> _icons = new List<Icon>();

    public void SetData(AbyssRankRewardInfo info, Action<Icon> onClick, Action<Icon> onPress, Action<Icon> onRelease)
    {
        Clear();
        if (info == null)
            return;
        if (rankLabel != null)
            rankLabel.text = info.rankMin == info.rankMax ? info.rankMin.ToString() : string.Format("{0}-{1}", info.rankMin, info.rankMax);
        // Without a template or a grid, only the rank label is set.
        if (iconTemplate == null || grid == null)
            return;
        long[] ids = info.allRewardId;
        int[] values = info.allRewardValue;
        // Ids and amounts are paired by index, and the shorter array sets the count.
        for (int i = 0; i < ids.Length && i < values.Length; i++)
        {
            // Non-positive ids or amounts, and ids with no item config, add no icon.
            if (ids[i] <= 0 || values[i] <= 0)
                continue;
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(ids[i]);
            if (item == null)
                continue;
            GameObject go = NGUITools.AddChild(grid.gameObject, iconTemplate.gameObject);
            go.SetActive(true);
            Icon icon = go.GetComponent<Icon>();
            IconData data = new IconData(item.ImagePath, item.LocName, "X" + values[i]);
            // The item id is kept on the icon data, so the click, press and release handlers can
            // tell which reward was touched.
            data.Data = ids[i];
            icon.FeedData(data);
            icon.OnIconClickDelegate = onClick;
            icon.OnIconPressDelegate = onPress;
            icon.OnIconRelaseDelegate = onRelease;
            _icons.Add(icon);
        }
        // The template is hidden, so only the clones, each activated above, are visible icons.
        iconTemplate.gameObject.SetActive(false);
        grid.Reposition();
    }

    public void Clear()
    {
        for (int i = 0; i < _icons.Count; i++)
        {
            _icons[i].Dispose();
            Destroy(_icons[i].gameObject);
        }
        _icons.Clear();
    }
}

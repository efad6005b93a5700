/*
 * Fills a relocation mail report popup from the "data" hashtable in its show parameter. It sets
 * the title and body text, loads a header texture, shows an optional resource block and rebuilds
 * one grid cell per reward item. Last, it sizes the background sprite to fit. UpdateBackground has
 * to run after UpdateResource and UpdateItems, because it reads the resource block's active state
 * and the grid's child count that those two steps set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class RelocationReportPopup : BaseReportPopup
{
    public ResourceComponent ResourceComponent;
    public UIGrid Grid;
    public GameObject ItemPrefab;
    public UILabel LabelRewardTitle;
    public UISprite SpriteBackground;

    private List<TreasureItemRenderer> _items = new List<TreasureItemRenderer>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // The show parameter must be a Parameter whose hashtable holds a Hashtable under "data".
        // UpdateResource and UpdateItems read it without null checks.
        var param = orgParam as Parameter;

        LabelRewardTitle.text = Utils.XLAT("id_rewards");

        if (mailcontent)
        {
            mailcontent.text = maildata.GetBodyString();
        }

        if (headerTexture)
        {
            BuilderFactory.Instance.Build(headerTexture, "Texture/GUI_Textures/mail_report_winner", onBuildComplete: null, isTempAsset: false, isAutoDestroy: true);
        }

        var dictData = param.hashtable["data"] as Hashtable;
        UpdateResource(dictData);
        UpdateItems(dictData);
        UpdateBackground();
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void ClearItems()
    {
        foreach (var item in _items)
        {
            // Each old cell is detached from the grid before Destroy, because Destroy only takes
            // effect at the end of the frame. Detaching lowers the grid's child count at once, and
            // UpdateBackground counts rows from that number in the same call.
            item.gameObject.SetActive(true);
            item.transform.parent = null;

            UnityEngine.Object.Destroy(item.gameObject);
        }

        _items.Clear();
    }

    private void UpdateResource(Hashtable ht)
    {
        if (ht.ContainsKey("resource"))
        {
            var data = ht["resource"] as Hashtable;
            if (data != null && data.Count > 0)
            {
                // The short-format flag is written into the incoming resource table itself before
                // the table is fed to the component.
                data["shortFormat"] = true;
                ResourceComponent.FeedData<ResourceComponentData>(data);
                ResourceComponent.gameObject.SetActive(true);
            }
            else
            {
                ResourceComponent.gameObject.SetActive(false);
            }
        }
        else
        {
            ResourceComponent.gameObject.SetActive(false);
        }
    }

    private void UpdateItems(Hashtable ht)
    {
        ClearItems();

        if (ht.ContainsKey("item"))
        {
            var data = ht["item"] as Hashtable;
            if (data != null && data.Count > 0)
            {
                foreach (var key in data.Keys)
                {
                    // Each key/value pair of the "item" table is an item ID string and a count
                    // string. DatabaseTools.UpdateData parses them into a long and an int, both
                    // starting from 0.
                    var item = Utils.DuplicateGOB(ItemPrefab, Grid.transform);
                    item.SetActive(true);

                    long ID = 0;
                    int cnt = 0;

                    DB.DatabaseTools.UpdateData(key as string, ref ID);
                    DB.DatabaseTools.UpdateData(data[key] as string, ref cnt);

                    var itemRenderer = item.GetComponent<TreasureItemRenderer>();
                    itemRenderer.SetData(ID, cnt);

                    _items.Add(itemRenderer);
                }

                // The item prefab is hidden and the grid repositioned only when the item table is
                // non-empty.
                ItemPrefab.gameObject.SetActive(false);
                Grid.Reposition();
            }
        }
    }

    private void UpdateBackground()
    {
        // Worked height: with the resource block visible, 5 grid children, maxPerLine 4 and
        // cellHeight 100, rows = ceil(5/4) = 2, so the height is 200 + 2*100 + 50 = 450.
        // childCount counts every child of the grid transform, including the prefab if it sits
        // there.
        int height = ResourceComponent.gameObject.activeSelf ? 200 : 0;
        int rows = (int)System.Math.Ceiling(Grid.transform.childCount * 1.0f / Grid.maxPerLine);
        height += rows * (int)Grid.cellHeight + 50;//50是上下边距
        SpriteBackground.height = height;
    }
}

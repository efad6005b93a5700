/*
 * Lists the equipment material items held for a bag type in a grid ordered by item priority,
 * highlights one, and shows it in a larger icon. Init clears the grid, looks up the static item
 * info for each held consumable, and builds a fresh widget per item. It then selects the stored
 * id, or else the first item. Clicks go through OnSelectedHandler, which moves the highlight and
 * refreshes the large icon.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialContent : MonoBehaviour
{
    public GameObject empty;
    public UIGrid grid;
    public EquipmentMaterialComponent template;
    public UIScrollView scrollView;
    public Icon material;

    List<EquipmentMaterialComponent> contentList;
    List<ItemStaticInfo> currentList;
    EquipmentMaterialComponent current;
    long currentSelectInfoID;
    BagType bagType;

    public void Init(BagType bagType)
    {
        this.bagType = bagType;

        // The grid is cleaned and the widget list recreated on every Init, rather than reusing
        // widgets.
        ClearGrid();

        List<ConsumableItemData> dataList = ItemBag.Instance.GetConsumableEquipmentMaterialItems(bagType);
        currentList = new List<ItemStaticInfo>();
        for (int i = 0; i < dataList.Count; i++)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(dataList[i].internalId);
            currentList.Add(info);
        }
        // Sorts by ascending priority, so a lower Priority value appears earlier.
        currentList.Sort(delegate (ItemStaticInfo x, ItemStaticInfo y)
        {
            return x.Priority.CompareTo(y.Priority);
        });
        empty.SetActive(currentList.Count == 0);

        contentList = new List<EquipmentMaterialComponent>();
        for (int i = 0; i < currentList.Count; ++i)
        {
            var go = NGUITools.AddChild(grid.gameObject, template.gameObject);
            go.SetActive(true);
            EquipmentMaterialComponent commponent = go.GetComponent<EquipmentMaterialComponent>();
            commponent.OnSelectedHandler = OnSelectedHandler;
            contentList.Add(commponent);

            commponent.FeedData(new EquipmentMaterialComponentData(currentList[i]));
            // currentSelectInfoID keeps its value between Init calls, so a material that is still
            // held can be selected again after a rebuild.
            if (commponent.itemInfo.internalId == currentSelectInfoID)
            {
                current = commponent;
                current.Select = true;
            }
        }
        // Falls back to the first widget only when nothing matched, and stores that widget's id
        // for the next Init.
        if (current == null && contentList.Count > 0)
        {
            current = contentList[0];
            current.Select = true;
            currentSelectInfoID = current.itemInfo.internalId;
        }
        material.gameObject.SetActive(current != null);
        if (current != null)
        {
            IconData data = new IconData(current.itemInfo.ImagePath, new string[] { current.itemInfo.LocName, current.itemInfo.LocDescription });
            data.Data = current.itemInfo.internalId;
            material.FeedData(data);
        }
        scrollView.ResetPosition();
        grid.repositionNow = true;
    }

    public void Dispose()
    {
    }

    void OnSelectedHandler(EquipmentMaterialComponent selected)
    {
        // Clicks on the item already selected, or clicks made before any selection exists, change
        // nothing.
        if (current != null && current.itemInfo.internalId != selected.itemInfo.internalId)
        {
            currentSelectInfoID = selected.itemInfo.internalId;
            current.Select = false;
            current = selected;
            current.Select = true;
            material.FeedData(new IconData(current.itemInfo.ImagePath, new string[] { current.itemInfo.LocName, current.itemInfo.LocDescription }));
        }
    }

    void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}

/*
 * Lists the wish well's yields for every configured level in a scrolling grid. UpdateUI first
 * clears the old rows. It then instantiates one renderer per level, from 1 to the table's level
 * count, and fills it. Finally it repositions the grid and resets the scroll. OnHide clears the
 * rows again, so no row objects remain while the popup is hidden.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class BuildingInfoWishWellMoreInfo : Popup
{
    public UIGrid m_Grid;
    public UIScrollView m_ScrollView;
    public GameObject m_ItemPrefab;

    /// <summary>
    /// Rows created by UpdateUI; ClearData destroys each one and empties the list.
    /// </summary>
    private List<BuildingInfoWishWellMoreInfoItemRenderer> m_ItemList = new List<BuildingInfoWishWellMoreInfoItemRenderer>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        ClearData();
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void ClearData()
    {
        int count = m_ItemList.Count;
        for (int i = 0; i < count; i++)
        {
            BuildingInfoWishWellMoreInfoItemRenderer itemRenderer = m_ItemList[i];
            // Detaching before Destroy takes the row out of the grid at once. Unity defers the
            // actual destruction to the end of the frame, so a Reposition in the same frame would
            // otherwise still count it.
            itemRenderer.transform.parent = null;
            Destroy(itemRenderer.gameObject);
        }

        m_ItemList.Clear();
    }

    private void UpdateUI()
    {
        ClearData();

        int levelCount = ConfigManager.inst.DB_WishWell.GetLevelCount();
        for (int i = 0; i < levelCount; i++)
        {
            // Levels are 1-based: index 0 renders level 1.
            int level = i + 1;
            WishWellData wishWellData = ConfigManager.inst.DB_WishWell.GetWishWellDataByLevel(level);
            GameObject itemObject = GameObject.Instantiate<GameObject>(m_ItemPrefab);
            itemObject.transform.parent = m_Grid.transform;
            // The scale is reset to one after reparenting, so rows keep the prefab's intended size
            // under the grid.
            itemObject.transform.localScale = Vector3.one;
            itemObject.SetActive(true);

            BuildingInfoWishWellMoreInfoItemRenderer itemRenderer = itemObject.GetComponent<BuildingInfoWishWellMoreInfoItemRenderer>();
            itemRenderer.SetData(level, wishWellData.Food, wishWellData.Wood, wishWellData.Ore, wishWellData.Silver, wishWellData.FreeGem);
            m_ItemList.Add(itemRenderer);
        }

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }
}

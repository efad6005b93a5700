/*
 * Shows a popup that lists the gems which fit one socket of an item, and embeds the gem the user
 * picks. OnOpen stores the Parameter, picks the translated texts for the slot type and builds the
 * list. UpdateUI clones one GemItemSlot per matching gem into the grid, and each slot reports
 * clicks through OnGemSelected. OnEmbedGemPressed passes the selection to
 * GemManager.Instance.Embed and, on success, runs the caller's callback, closes the popup and
 * plays a sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using GemConfig;

public class EquipmentGemInsetPopup : Popup
{
    public GameObject m_GemItemSlot;
    public GameObject m_NoGemItem;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;

    public UILabel title;
    public UILabel tip;
    public UILabel emptyTip;
    public HelpBtnComponent bt;

    private Parameter m_Parameter;
    private List<GemItemSlot> m_ItemList = new List<GemItemSlot>();
    private GemItemSlot m_CurrentSelection;

    /// <summary>
    /// slotType picks which gems are fetched and gemType filters them. inventoryData and slotIndex
    /// name the item and socket passed to Embed. callback may be null.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public GemConstant.SlotType slotType;
        public GemConstant.GemType gemType;
        public int slotIndex;
        public InventoryItemData inventoryData;
        public Action callback;
    }

    /// <summary>
    /// The cast has no check, so this popup must be opened with a Parameter. The dragon_knight slot
    /// type swaps all three text keys and also the help button ID.
    /// </summary>
    public override void OnOpen( UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		m_Parameter = orgParam as Parameter;

        string stitle = "forge_armory_gemstone_socket_subtitle";
        string stip = "toast_forge_gemstone_select_gemstone";
        string emptyTipText = "forge_armory_no_suitable_gemstones_description";
        if (m_Parameter.slotType == GemConstant.SlotType.dragon_knight)
        {
            stitle = "forge_armory_dk_runestone_socket_subtitle";
            stip = "toast_forge_dk_runestone_select_gemstone";
            emptyTipText = "forge_armory_dk_no_suitable_runestones_description";
            bt.ID = "help_forge_dk_embed_runestone";
        }

                
        title.text = Utils.XLAT(stitle);
        tip.text = Utils.XLAT(stip);
        emptyTip.text = Utils.XLAT(emptyTipText);
        UpdateUI();
    }
    public override void OnClose( UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam); 
	}

	public void OnClosePressed()
	{
        ClearData();
		UIManager.inst.ClosePopup (this.ID);
	}

    /// <summary>
    /// Embeds only when a slot was chosen and still reports Selected; otherwise a toast is shown
    /// whose key depends on the slot type. If Embed reports failure, the popup stays open.
    /// </summary>
    public void OnEmbedGemPressed()
    {
        if (m_CurrentSelection != null && m_CurrentSelection.Selected)
        {
            GemManager.Instance.Embed(m_CurrentSelection.GemData, m_Parameter.inventoryData, m_Parameter.slotIndex, (ret, data) =>
            {
                if (ret)
                {
                    if(m_Parameter.callback != null)
                    {
                        m_Parameter.callback();
                    }
                    OnClosePressed();
                    AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_embed");
                }
            });
        }
        else
        {
            string stip = "toast_forge_gemstone_select_gemstone";
            if (m_Parameter.slotType == GemConstant.SlotType.dragon_knight)
            {
                stip = "toast_forge_armory_dk_select_gemstone";
            }
            UIManager.inst.toast.Show(Utils.XLAT(stip));
        }
    }

    #region function
    /// <summary>
    /// Unparenting each clone before Destroy, which Unity defers, keeps the grid's Reposition in
    /// the same frame from counting the old slots. ClearData also runs on close.
    /// </summary>
    private void ClearData()
    {
        foreach(var item in m_ItemList)
        {
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            UnityEngine.Object.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    private void UpdateUI()
    {
        ClearData();

        var gemList = DBManager.inst.DB_Gems.GetGemsBySlotType(m_Parameter.slotType);
        for (int i = 0; i < gemList.Count; i++)
        {
            var gemData = gemList[i];
            // Skips gems of another gem type and gems already inlaid.
            if (gemData.GemType != m_Parameter.gemType || gemData.Inlaid)
            {
                continue;
            }

            GameObject g = UnityEngine.Object.Instantiate<GameObject>(m_GemItemSlot);
            g.SetActive(true);
            // Setting parent keeps the world transform, so position, rotation and scale are then
            // reset in grid space.
            g.transform.parent = m_Grid.transform;
            g.transform.localPosition = UnityEngine.Vector3.zero;
            g.transform.localRotation = UnityEngine.Quaternion.identity;
            g.transform.localScale = UnityEngine.Vector3.one;

            GemItemSlot itemSlot = g.GetComponent<GemItemSlot>();
            itemSlot.SetData(gemData, OnGemSelected);
            m_ItemList.Add(itemSlot);
        }

        m_NoGemItem.SetActive(m_ItemList.Count == 0);

        m_Grid.sorting = UIGrid.Sorting.Custom;
        m_Grid.onCustomSort = Comparison;
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Sorts higher level first, then lower internalId. With x at level 3 and y at level 5, the
    /// result is 5 - 3 = 2, so y sorts ahead.
    /// </summary>
    private static int Comparison(Transform x, Transform y)
    {
        GemItemSlot itemA = x.GetComponent<GemItemSlot>();
        GemItemSlot itemB = y.GetComponent<GemItemSlot>();
        int result = itemB.GemConfig.level - itemA.GemConfig.level;
        if(result == 0)
        {
            result = (int)(itemA.GemConfig.internalId - itemB.GemConfig.internalId);
        }
        return result;
    }

    private void OnGemSelected(GemItemSlot gemData)
    {
        m_CurrentSelection = gemData;
    }
    #endregion
}

/*
 * Shows a horizontal bar of active dragon knight talent slots and opens the shared detail panel
 * when a slot is clicked. Init must run once first: it clones the hidden template once per
 * configured slot, spaces the clones along the scroll view, wires their clicks and hides the bar.
 * Show refills the slots each time, owned talents first and unowned ones after, and closes any
 * open detail panel.
 */
using UnityEngine;
using System.Collections.Generic;

using Pathfinding.Serialization.JsonFx;

using DB;
using UI;


public class DragonKnightTalentMiniDlg : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        public UIViewport viewPort;
        public DragonKnightTalentMiniSlot miniSlotOrg;
        public UIWidget slotWidget;
        public UIScrollView scrollView;
        public DragonKnightTalentMiniDetailDlg detailDlg;

        public List<DragonKnightTalentMiniSlot> slots = new List<DragonKnightTalentMiniSlot>();
    }

    [SerializeField]
    private Panel panel;

    public void Init()
    {
        int count = ConfigManager.inst.DB_DragonKnightTalentActive.slotCount;
        panel.slots.Clear();
        for (int i = 0; i < count; i++)
        {
            GameObject go = NGUITools.AddChild(panel.scrollView.gameObject, panel.miniSlotOrg.gameObject);
            go.name = string.Format("slot_{0}", 100 + i);
            // Slots sit width + 10 apart from the origin; with an 80-pixel slot widget, x is 0,
            // 90, 180 and so on.
            go.transform.localPosition = new Vector3((panel.slotWidget.width + 10) * i, 0, 0);
            go.SetActive(true);
            DragonKnightTalentMiniSlot slot = go.GetComponent<DragonKnightTalentMiniSlot>();
            slot.onSkillClick = OnSlotClick;
            panel.slots.Add(slot);
        }
        panel.scrollView.ResetPosition();

        Hide();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        panel.scrollView.ResetPosition();
        panel.detailDlg.Close();
        if (panel.viewPort.sourceCamera == null)
        {
            panel.viewPort.sourceCamera = UIManager.inst.ui2DCamera;
        }
        int passiveTalentCount = 0;
        DragonKnightTalentActiveInfo d;
        DragonKnightTalentData hasActiveTalentData;
        // Two passes over the 1-based slot indexes fill panel.slots in order, owned talents first.
        // Each slot is filled once as long as Init created slotCount slots.
        for (int i = 0; i < ConfigManager.inst.DB_DragonKnightTalentActive.slotCount; i++)
        {
            d = ConfigManager.inst.DB_DragonKnightTalentActive.GetSkillBySlotIndex(i + 1);
            hasActiveTalentData = DBManager.inst.DB_DragonKnightTalent.Get(d.talentId);
            if (hasActiveTalentData != null)
            {
                panel.slots[passiveTalentCount++].Setup(d.internalId);
            }
        }
        for (int i = 0; i < ConfigManager.inst.DB_DragonKnightTalentActive.slotCount; i++)
        {
            d = ConfigManager.inst.DB_DragonKnightTalentActive.GetSkillBySlotIndex(i + 1);
            hasActiveTalentData = DBManager.inst.DB_DragonKnightTalent.Get(d.talentId);
            if (hasActiveTalentData == null)
            {                
                panel.slots[passiveTalentCount++].Setup(d.internalId);
            }
        }

    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnSlotClick(long skillInternalId)
    {
        // The long id is narrowed to int because the detail dialog's Open takes an int.
        panel.detailDlg.Open((int)skillInternalId);
    }

    /// <summary>
    /// Binds the Panel fields by child path, hides the template slot and rebinds the detail dialog
    /// as well.
    /// </summary>
    public void Reset()
    {
        GameObject go = transform.Find("BottomList/SkillSlotOrg").gameObject;
        panel.miniSlotOrg = go.GetComponent<DragonKnightTalentMiniSlot>();
        panel.slotWidget = go.GetComponent<UIWidget>();
        panel.miniSlotOrg.Reset();
        panel.miniSlotOrg.gameObject.SetActive(false);

        go = transform.Find("BottomList/svCamera").gameObject;
        panel.viewPort = go.GetComponent<UIViewport>();
        go = transform.Find("BottomList/Slots").gameObject;
        panel.scrollView = go.GetComponent<UIScrollView>();
        go = transform.Find("SkillDetail").gameObject;
        panel.detailDlg = go.GetComponent<DragonKnightTalentMiniDetailDlg>();
        panel.detailDlg.Reset();
    }
}

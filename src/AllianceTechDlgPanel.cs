/*
 * Lists the techs of one tier as slots in a scrolling grid and routes each slot's buttons to the
 * donate, mark, research and speed-up actions. Setup grows the slot list on demand by cloning
 * allianceSlotOrg, fills one slot per tech id, hides the extra slots and scrolls to a focused
 * slot. The mark and research requests call Setup again with the same tier when the server
 * replies, and the research reply focuses the tech just started.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using DB;
using I2.Loc;

public class AllianceTechDlgPanel : MonoBehaviour
{
    /// <summary>
    /// Tier passed to the last Setup; the request callbacks reuse it to redraw.
    /// </summary>
    int _tier;

    [System.Serializable]
    protected class Panel
    {
        public Transform panelTrans;
        public UILabel title;
        public UIScrollView scorllView;
        public UIGrid allianceGrid;
        public AllianceTechSlot allianceSlotOrg;
        /// <summary>
        /// Slots persist across calls and are only appended to, so a tier with fewer techs reuses
        /// the first slots and hides the rest.
        /// </summary>
        public List<AllianceTechSlot> slots = new List<AllianceTechSlot>();
    }

    [SerializeField]
    Panel panel;
    public void Setup(int tier, long focusedTechId)
    {
        _tier = tier;

        List<long> techIdList = DBManager.inst.DB_AllianceTech.GetAllianceTechIdListByTier(_tier);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("num", _tier.ToString());
        panel.title.text = ScriptLocalization.GetWithPara("alliance_knowledge_level_num", param, true);
        // With no id list for the tier, only the title changes and the slots keep their previous
        // content.
        if (techIdList == null)
            return;

        // Clones only the missing slots: with 3 existing and 5 techs it creates indices 3 and 4,
        // named tech_103 and tech_104, spaced 310 units apart.
        for (int i = panel.slots.Count; i < techIdList.Count; ++i)
        {
            GameObject newTech = NGUITools.AddChild(panel.allianceGrid.gameObject, panel.allianceSlotOrg.gameObject);
            newTech.name = string.Format("tech_{0}", 100 + i);
            AllianceTechSlot tech = newTech.GetComponent<AllianceTechSlot>();
            tech.onSlotClick = OnDonateClick;
            tech.onMarkClick = OnMarkButtonClick;
            tech.onSpeedUpClick = OnSpeedUpButtonClick;
            tech.transform.localPosition = new Vector3(0, -310 * i, 0);
            tech.onResearchClick = OnResearchButtonClick;
            panel.slots.Add(tech);
        }

        for (int i = 0; i < techIdList.Count; ++i)
        {
            panel.slots[i].gameObject.SetActive(true);
            panel.slots[i].Setup(techIdList[i]);
        }

        // Focus stays on the top slot when the requested id, or the marked tech, is not in this
        // tier.
        int focusedIndex = 0;
        if (focusedTechId != 0)
        {
            for (int i = 0; i < techIdList.Count; ++i)
            {
                panel.slots[i].gameObject.SetActive(true);
                panel.slots[i].Setup(techIdList[i]);

                if (focusedTechId == techIdList[i])
                {
                    focusedIndex = i;
                    break;
                }
            }
        }
        else
        {
            // With no explicit focus, the list scrolls to the alliance's marked tech.
            for (int i = 0; i < techIdList.Count; ++i)
            {
                if (PlayerData.inst.allianceData.techMark == techIdList[i])
                {
                    focusedIndex = i;
                    break;
                }
            }
        }

        for (int i = techIdList.Count; i < panel.slots.Count; ++i)
        {
            panel.slots[i].gameObject.SetActive(false);
        }

        panel.scorllView.ResetPosition();
        // Each slot is 310 units tall, so after the reset, moving by 310 per index brings the
        // focused slot to the top: index 2 moves 620.
        panel.scorllView.MoveRelative(new Vector3(0, 310 * focusedIndex, 0));

        // Switching the object off and back on makes Unity run OnDisable and OnEnable on it and
        // its active children.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void OnDonateClick(long researchId)
    {
        AllianceTechInfo techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
        // Techs at max level open no donate popup unless they are unlimited techs.
        if (ConfigManager.inst.DB_AllianceTech.IsMaxLevel(researchId) && !AllianceTechUtils.IsUnlimitedTech(techInfo))
            return;

        var param = new AllianceTechDonateDlg.AllianceTechDonateParam();
        param.researchId = researchId;
        UIManager.inst.OpenPopup("AllianceTech/AllianceTechDonatePopUp", param);
    }

    public void OnMarkButtonClick(long researchId)
    {
        // The callback ignores the success flag and redraws the tier either way.
        RequestManager.inst.SendRequest("AllianceTech:mark", Utils.Hash("research_id", researchId), (bool result, object orgData) =>
        {
            Setup(_tier, 0);
        }, true);
    }

    public void OnResearchButtonClick(long researchId)
    {
        RequestManager.inst.SendRequest("AllianceTech:research", Utils.Hash("research_id", researchId), (bool result, object orgData) =>
        {
            Setup(_tier, researchId);
        }, true);
    }

    public void OnSpeedUpButtonClick(long researchId)
    {
        // Speed-up applies only to the tech currently being researched; any other id is logged and
        // ignored.
        if(researchId!= DBManager.inst.DB_AllianceTech.researchingId)
        {
            D.error("want to speedup {0}, but now researching is {1}", researchId, DBManager.inst.DB_AllianceTech.researchingId);
            return;
        }

        // Requires R4 membership, then a positive MaxCanUseCount, with a toast for each failure,
        // before the speed-up popup opens.
        if(!PlayerData.inst.isAllianceR4Member)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_permission"), null, 3f, false);
            return;
        }

        if(AllianceTechSpeedUpLogic.Instance.MaxCanUseCount <= 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_funds"), null, 3f, false);
            return;
        }

        UIManager.inst.OpenPopup("AllianceTech/AllianceTechSpeedUpPopup", new AllianceTechSpeedUpPopup.Parameter()
        {
            researchId = researchId
        });
    }
}

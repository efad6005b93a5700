/*
 * Shows one dragon knight talent tree at a time and keeps it current. ChangeTree records the
 * 0-based tab and calls FreshTree, which refreshes the per-tree counts and the points left.
 * FreshTree then fills a pool of slot objects from the 1-based tree's config, and SetSlot and
 * AddLine fill a pool of requirement lines that HideLines rewinds before each pass. Data change
 * events and maxed-talent reports from the enhance popup only raise _needUpdate, so Update
 * rebuilds at most once per frame. A talent maxed in the popup is remembered by id and tree until
 * that tree is redrawn, and that redraw plays the unlock effect.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The dragon knight's talent trees ("DragonKnight/DragonKnightTalentTreeDlg"): one tab per tree
/// (Parameter.index counts from 0, trees from 1), its talents laid out by tier and row with the
/// requirement lines between them, the talents learned per tree and the talent points left. A
/// talent opens DragonKnightTalentEnhancePopup, which learns it ("DragonKnight:activeTalent").
/// </summary>
public class DragonKnightTalentTreeDlg : Dialog
{
    /// <summary>
    /// Slot layout in local units: x = FIRST_SLOT_DELTA + SLOT_HER_STEP * tier and y =
    /// SLOT_VET_STEP * (row - 2), so row 2 sits on y = 0 and tier 1, row 3 lands at (630, 180).
    /// </summary>
    public const int FIRST_SLOT_DELTA = 400;
    public const int SLOT_HER_STEP = 230;
    public const int SLOT_VET_STEP = 180;
    private const string ENHANCE_POPUP = "DragonKnight/DragonKnightTalentEnhancePopup";
    private const string UNLOCK_VFX = "Prefab/VFX/fx_unlock";

    public class Parameter : Dialog.DialogParameter
    {
        public int index;
    }

    public UILabel talentLeftPoint;
    /// <summary>Per tree tab: the number of talent levels learned in it.</summary>
    public UILabel[] talentTreeCount;
    /// <summary>Per tree tab: the selected-tab highlight.</summary>
    public GameObject[] tabSelected;
    public UIScrollView panelScrollView;
    public Transform slotsParent;
    public DragonKnightTalentSlot talentSlotOrg;
    public Transform linesParent;
    public TalentLine lineOrg;

    /// <summary>
    /// These pools only grow: slots and lines are cloned on demand, and the ones not needed are
    /// hidden rather than destroyed.
    /// </summary>
    private readonly List<DragonKnightTalentSlot> _slots = new List<DragonKnightTalentSlot>();
    private readonly List<TalentLine> _lines = new List<TalentLine>();
    /// <summary>
    /// Counts the pooled lines the current pass has used; HideLines rewinds it to 0 and AddLine
    /// advances it.
    /// </summary>
    private int _usedLines;
    private int _treeIndex = -1;
    private bool _needUpdate;
    /// <summary>
    /// Holds the talent id and the 1-based tree of the last talent the popup reported as maxed; -1
    /// means nothing is pending.
    /// </summary>
    private long _maxedTalentId = -1;
    private int _maxedTree = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        talentSlotOrg.gameObject.SetActive(false);
        lineOrg.gameObject.SetActive(false);
        Parameter param = orgParam as Parameter;
        // Reset so that ChangeTree does not return early when the dialog reopens on the tab it
        // showed last time.
        _treeIndex = -1;
        ChangeTree(param != null ? param.index : 0);
        DBManager.inst.DB_DragonKnight.onDataChanged += OnDragonKnightDataChanged;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (GameEngine.IsAvailable && !GameEngine.IsShuttingDown)
        {
            DBManager.inst.DB_DragonKnight.onDataChanged -= OnDragonKnightDataChanged;
        }
    }

    void OnDragonKnightDataChanged(DragonKnightData data)
    {
        // Only flags the change; Update rebuilds once on the next frame, however many events
        // arrive in between.
        _needUpdate = true;
    }

    public void Update()
    {
        if (_needUpdate)
        {
            _needUpdate = false;
            FreshTree(false);
        }
    }

    public void OnTreeTag1Click()
    {
        ChangeTree(0);
    }

    public void OnTreeTag2Click()
    {
        ChangeTree(1);
    }

    public void OnTreeTag3Click()
    {
        ChangeTree(2);
    }

    void ChangeTree(int index)
    {
        // Reselecting the current tab does nothing, so the scroll position is kept.
        if (_treeIndex == index)
        {
            return;
        }
        _treeIndex = index;
        for (int i = 0; tabSelected != null && i < tabSelected.Length; i++)
        {
            tabSelected[i].SetActive(i == index);
        }
        FreshTree(true);
    }

    void FreshTree(bool scrollBack)
    {
        // Counts are refreshed for every tab, not only the shown one; tab i shows tree i + 1.
        for (int i = 0; talentTreeCount != null && i < talentTreeCount.Length; i++)
        {
            talentTreeCount[i].text = DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(i + 1).ToString();
        }
        DragonKnightData knight = PlayerData.inst.dragonKnightData;
        talentLeftPoint.text = string.Format("{0}: {1}", Utils.XLAT("player_profile_skill_points"), knight != null ? knight.TalentPoint : 0);

        // Trees count from 1 in config, while _treeIndex counts from 0.
        List<DragonKnightTalentTreeInfo> treeInfos = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentsByTreeIndex(_treeIndex + 1);
        int count = treeInfos != null ? treeInfos.Count : 0;
        while (_slots.Count < count)
        {
            GameObject go = NGUITools.AddChild(slotsParent.gameObject, talentSlotOrg.gameObject);
            // Clone names are numbered from 100 by pool position, so the third slot is
            // "Talent_slot_102".
            go.name = string.Format("Talent_slot_{0}", 100 + _slots.Count);
            _slots.Add(go.GetComponent<DragonKnightTalentSlot>());
        }
        // Lines are rewound before the slots are set, because SetSlot adds each talent's lines
        // afresh.
        HideLines();
        for (int i = 0; i < count; i++)
        {
            SetSlot(_slots[i], treeInfos[i]);
        }
        for (int i = count; i < _slots.Count; i++)
        {
            _slots[i].gameObject.SetActive(false);
        }
        // The maxed marker is dropped only after its own tree has been drawn, so it waits until
        // that tree is the one shown.
        if (_treeIndex + 1 == _maxedTree)
        {
            _maxedTalentId = -1;
            _maxedTree = -1;
        }
        // Only a tab change scrolls back; data refreshes keep the player's position.
        if (scrollBack)
        {
            panelScrollView.ResetPosition();
        }
    }

    void SetSlot(DragonKnightTalentSlot slot, DragonKnightTalentTreeInfo treeInfo)
    {
        slot.gameObject.SetActive(true);
        slot.talentTreeId = treeInfo.internalId;
        slot.onTalentSlotClick = OnTalentSlotClick;
        // Pointing the slot's drag at the panel's scroll view lets the player drag the list from a
        // slot.
        if (slot.panel.dragScrollView != null)
        {
            slot.panel.dragScrollView.scrollView = panelScrollView;
        }
        slot.transform.localPosition = new Vector3(FIRST_SLOT_DELTA + SLOT_HER_STEP * treeInfo.tier, SLOT_VET_STEP * (treeInfo.row - 2), 0);

        ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
        DragonKnightTalentInfo current = conf.GetCurrentLevelTalentByTalentTreeId(treeInfo.internalId);
        Requirements reqs = conf.GetRequirementsByTalentTreeId(treeInfo.internalId);
        bool requirementJustMaxed = false;
        // Each requirement draws a line from the required talent's cell to this one, and its id is
        // checked against the just-maxed talent.
        if (reqs != null && reqs.requires != null)
        {
            foreach (string key in reqs.requires.Keys)
            {
                long requireId = 0;
                // requireId stays 0 unless DatabaseTools.UpdateData fills it from the key. A key
                // that leads to no talent info draws no line and is not compared with the maxed
                // id.
                DatabaseTools.UpdateData(key, ref requireId);
                DragonKnightTalentInfo requireInfo = conf.GetDragonKnightTalentInfo(requireId);
                if (requireInfo == null)
                {
                    continue;
                }
                DragonKnightTalentTreeInfo startInfo = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(requireInfo.talentTreeInternalId);
                if (startInfo != null)
                {
                    // The line is drawn active only when this talent has a current level and the
                    // required talent is owned.
                    AddLine(treeInfo, startInfo, current != null && DBManager.inst.DB_DragonKnightTalent.IsTalentOwned(requireId));
                }
                requirementJustMaxed |= requireId == _maxedTalentId;
            }
        }
        // A talent whose requirement was just maxed and that is not learned yet shows the unlock.
        if (requirementJustMaxed && current == null)
        {
            StartCoroutine(PlayUnlockEffect(0.2f, slot.transform));
        }
    }

    IEnumerator PlayUnlockEffect(float delay, Transform parent)
    {
        yield return new WaitForSeconds(delay);
        VfxManager.Instance.CreateAndPlay(UNLOCK_VFX, parent);
        AudioManager.Instance.PlaySound("sfx_lord_talent_unlock", false);
    }

    void AddLine(DragonKnightTalentTreeInfo end, DragonKnightTalentTreeInfo start, bool active)
    {
        // Clones lines until index _usedLines exists, which is one clone per call once the pool is
        // used up.
        while (_usedLines >= _lines.Count)
        {
            GameObject go = NGUITools.AddChild(linesParent.gameObject, lineOrg.gameObject);
            go.name = string.Format("line_{0}", 100 + _lines.Count);
            _lines.Add(go.GetComponent<TalentLine>());
        }
        TalentLine line = _lines[_usedLines++];
        line.gameObject.SetActive(true);
        line.SetPosition(end.tier, end.row, start.tier, start.row, active);
    }

    void HideLines()
    {
        for (int i = 0; i < _lines.Count; i++)
        {
            _lines[i].gameObject.SetActive(false);
        }
        _usedLines = 0;
    }

    void OnTalentSlotClick(long talentTreeId)
    {
        // The popup reports a fully levelled talent through onTalentLvlUpFull; OnTalentMaxed only
        // records it and leaves the redraw to Update.
        DragonKnightTalentEnhancePopup popup = UIManager.inst.OpenPopup(ENHANCE_POPUP, new DragonKnightTalentEnhancePopup.Parameter { talentTreeId = talentTreeId }) as DragonKnightTalentEnhancePopup;
        if (popup != null)
        {
            popup.onTalentLvlUpFull += OnTalentMaxed;
        }
    }

    void OnTalentMaxed(long talentId, int tree)
    {
        // SetSlot reads these on the next rebuild and plays the unlock effect on unlearned talents
        // that require this one.
        _maxedTalentId = talentId;
        _maxedTree = tree;
        _needUpdate = true;
    }
}

/*
 * Dialog that shows one of three talent trees and a bar of scheme buttons. OnShow picks the tree
 * from a parameter or saved preference, subscribes to hero and talent data events, and selects the
 * bar button for the hero's skill group. Those events only set needUpdate, and Update redraws at
 * most once per frame. FreshTreeData places pooled slots and lines from config, and draws one line
 * per requirement. The enhance popup's callback records a maxed talent, so the next redraw plays
 * an unlock effect on slots that required it. OnHide removes every subscription OnShow added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JALVEDOR.Core;
using DB;
using I2.Loc;
using UI;

public class TalentTreeDlg : Dialog
{
    public const int FIRST_SLOT_DELTA = 400;
    public const int SLOT_HER_STEP = 230;
    public const int SLOT_VET_STEP = 180;

    [System.Serializable]
    protected class Panel
    {
        /// <summary>
        /// Indexed by tree index 0 to 2; used for the background colours and the line material
        /// tint.
        /// </summary>
        public Color[] backgroundColer = new Color[] { new Color(255, 74, 74, 141), new Color(73, 255, 97, 141), new Color(73, 81, 255, 141) };

        private bool isInit;

        /// <summary>
        /// Init creates exactly this many slots, and FreshTreeData indexes slots by tree entry, so
        /// a tree can hold at most 50 entries.
        /// </summary>
        public const int MAX_TALENT_SLOT_NUM = 50;

        public UITexture backgroundCircle;
        public UITexture backgroundImage;

        public TweenColor backgroundTweenCircle;
        public TweenColor backgroundTweenImage;

        public UILabel talentLeftPoint;

        public UILabel[] talentTreeTitle;

        public Transform[] talentTitleBackground;

        public UIScrollView panelScrollView;

        public int usedLineNum = 0;
        public Transform linesParent;
        public TalentLine lineOrg;
        public Material[] lineMats;
        public List<TalentLine> lines = new List<TalentLine>();

        public int usedSlotNum = 0;
        public Transform slotsParent;
        public TalentSlot talentSlotOrg;
		public UIButton BT_Reset;
        public List<TalentSlot> slots = new List<TalentSlot>();

        private int titleCurIndex = -1;
        /// <summary>
        /// The first call (titleCurIndex still -1) sets the colours at once; later calls tween them
        /// over 0.3 seconds. The tint is set on the line materials themselves, so every line using
        /// them changes together.
        /// </summary>
        public void SetTitleIndex(int titleIndex)
        {
            TweenBackgroundImage(titleIndex, titleCurIndex == -1);
            for (int i = 0; i < talentTitleBackground.Length; i++)
            {
                talentTitleBackground[i].gameObject.SetActive(false);
            }
            talentTitleBackground[titleIndex].gameObject.SetActive(true);
            if(lineMats != null)
            {
                for(int i = 0; i < lineMats.Length; i++)
                {
                    lineMats[i].SetColor("_TintColor", backgroundColer[titleIndex]);
                }
            }
            titleCurIndex = titleIndex;
        }

        private void TweenBackgroundImage(int titleIndex, bool imd = true)
        {
            if (imd)
            {
                backgroundCircle.color = backgroundColer[titleIndex];
                backgroundImage.color = backgroundColer[titleIndex];
            }
            else
            {
                TweenColor.Begin(backgroundCircle.gameObject, 0.3f, backgroundColer[titleIndex]);
                TweenColor.Begin(backgroundImage.gameObject, 0.3f, backgroundColer[titleIndex]);
            }
        }

        /// <summary>
        /// Runs once thanks to isInit. It clones 50 inactive slots named Talent_slot_100 to
        /// Talent_slot_149.
        /// </summary>
        public void Init()
        {
            if (!isInit)
            {
                for (int i = 0; i < MAX_TALENT_SLOT_NUM; i++)
                {
                    GameObject tempOb = NGUITools.AddChild(slotsParent.gameObject, talentSlotOrg.gameObject);
                    tempOb.name = string.Format("Talent_slot_{0}", 100 + i);
                    slots.Add(tempOb.GetComponent<TalentSlot>());
                    tempOb.SetActive(false);
                }
                usedSlotNum = 0;
                isInit = true;
            }
        }
    }

    [SerializeField]
    private Panel panel;

    public UIButtonBar _bar;
	private int tagIndex;

	private const int INVALIDFLAG = -1;

	/// <summary>
	/// reqid and treeindex hold a pending unlock effect; INVALIDFLAG means none is pending.
	/// </summary>
	private long reqid = INVALIDFLAG;
	private int treeindex = INVALIDFLAG;
    private bool needUpdate = false;

	public static string[] Titles = new string[] { "player_profile_skill_uppercase_war", "player_profile_skill_uppercase_economy", "player_profile_skill_uppercase_balance" };

	private const string vfxpath = "Prefab/VFX/fx_unlock";

	public class Parameter : Dialog.DialogParameter
	{
		public int index;
	}

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
		// Resetting to -1 keeps ChangeTag from returning early when the dialog reopens on the same
		// tree.
		tagIndex = -1;
        if (orgParam == null)
        {
            // Falls back to tree 1 when no preference has been saved.
            ChangeTag(PlayerPrefsEx.GetInt("talentTreeIndex", 1));
        }
        else
        {
            Parameter param = orgParam as Parameter;
            ChangeTag(param.index);
        }

		DBManager.inst.DB_hero.onDataChanged += HeroDataChange;
		DBManager.inst.DB_Talent.onDataChanged += OnTalentDataChange;
		DBManager.inst.DB_Talent.onDataRemoved += OnTalentDataChange;
        // Skill groups are 1-based and the bar is 0-based, so group 2 selects button 1.
        // OnSlotItemClick adds the 1 back.
        _bar.SelectedIndex = (int)PlayerData.inst.heroData.skillGroupId - 1;
        _bar.OnSelectedHandler += OnSelectedHandler;
    }

    /// <summary>
    /// Any selection sends a skill-group change request.
    /// </summary>
    void OnSelectedHandler(int index)
    {
        OnSlotItemClick();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        _bar.OnSelectedHandler -= OnSelectedHandler;

        DBManager.inst.DB_hero.onDataChanged -= HeroDataChange;
		DBManager.inst.DB_Talent.onDataChanged -= OnTalentDataChange;
		DBManager.inst.DB_Talent.onDataRemoved -= OnTalentDataChange;
	}

	/// <summary>
	/// Saves the choice, switches the title visuals, refreshes the locks and redraws with the
	/// scroll reset.
	/// </summary>
	void ChangeTag(int treeIndex)
	{
		if(tagIndex == treeIndex)
			return;
		tagIndex = treeIndex;
		PlayerPrefsEx.SetInt("talentTreeIndex", treeIndex);
		PlayerPrefsEx.Save();
		panel.SetTitleIndex(tagIndex);
        UpdateTalentSwitchStatus();
        FreshTreeData(tagIndex);
	}
    public void Update()
    {
        // Several data events in one frame lead to a single redraw, and the scroll position is
        // kept.
        if (needUpdate)
        {
            needUpdate = false;
            UpdateTalentSwitchStatus();
            FreshTreeData(tagIndex, false);
        }
    }

    private void UpdateTalentSwitchStatus()
    {
        if (PlayerData.inst.heroData == null) return;
        var buts = _bar.buttons;
        // The buttons are read before Clear so the locks can be rebuilt from scratch.
        _bar.Clear();

        // A page is a pair of buttons (normal, selected): the even button i is page i / 2 + 1.
        for (int i = 0; i < buts.Length; i += 2)
        {
            var index = i;
            // Allowance starts at 1 before benefits; a page above it is locked.
            if (GetEquipCanSwitchCount() < index / 2 + 1)
            {
                // For example, with an allowance of 2, i=0 (page 1) and i=2 (page 2) stay open and
                // i=4 (page 3) is locked.
                _bar.AddLock(index, OnLockItemClick); 
                var slot = buts[i].GetComponent<TalentSwitchSlot>();
                slot.Lock();
            }
        }
    }

	/// <summary>
	/// treeIndex is 0-based, while the config tables use treeIndex+1. All three titles are
	/// rewritten with their counts, not only the current one.
	/// </summary>
	void FreshTreeData(int treeIndex = 0, bool scollBack = true)
	{
        panel.Init();
        for (int i = 0; i < panel.talentTreeTitle.Length; i++)
        {
            panel.talentTreeTitle[i].text = string.Format("{0} [F9B845]{1}[-]", I2.Loc.ScriptLocalization.Get(Titles[i], true), DBManager.inst.DB_Talent.GetTalentTreeTalentCount(i + 1));
        }
        // When no hero row exists, the points label keeps its previous text.
        var heroData = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        if (heroData != null)
        {
            panel.talentLeftPoint.text = string.Format("{0}: {1}", Utils.XLAT("player_profile_skill_points"), heroData.skill_points);
        }

		List<TalentTreeInfo> treeInfos = ConfigManager.inst.DB_TalentTree.GetTalentsByTreeIndex(treeIndex+1);
        if (treeInfos != null)
        {
            panel.usedSlotNum = treeInfos.Count;
        }
        else
        {
            panel.usedSlotNum = 0;
        }

		// Must run before SetSlot, because SetSlot's lines append from usedLineNum.
		ClearLine ();
        for (int i = 0; i < panel.usedSlotNum; i++)
        {
			SetSlot (panel.slots [i], treeInfos[i]);
        }
		// After the tree containing the maxed talent has been drawn, the pending effect is cleared
		// so it plays only once. SetSlot has already checked it above.
		if (treeIndex + 1 == treeindex) 
		{
			reqid = INVALIDFLAG;
			treeindex = INVALIDFLAG;
		}

		// Hides pooled slots left over from a larger tree.
		for (int i = panel.usedSlotNum; i < panel.slots.Count; i++)
		{
			panel.slots[i].gameObject.SetActive(false);
		}
		if(scollBack)
		{
        	panel.panelScrollView.ResetPosition();
		}
        
		CheckResetButtonState ();
    }

    /// <summary>
    /// Places the slot at x = 400 + 230 × tier and y = 180 × (row - 2); for example, tier 2, row 3
    /// gives (860, 180). A requirement line is lit when this talent is learned and its prerequisite
    /// is owned. The unlock effect plays 0.2 seconds later on slots that require the pending talent
    /// and are not yet learned.
    /// </summary>
    private void SetSlot(TalentSlot slot, TalentTreeInfo talentTreeInfo)
    {
        slot.gameObject.SetActive(true);
        slot.talentTreeId = talentTreeInfo.internalId;
        slot.onTalentSlotClick = OnTalentSlotClick;
        slot.panel.dragScrollView.scrollView = panel.panelScrollView;
        slot.transform.localPosition = new UnityEngine.Vector3(FIRST_SLOT_DELTA + SLOT_HER_STEP * talentTreeInfo.tier, SLOT_VET_STEP * (talentTreeInfo.row - 2), 0);

        PlayerTalentInfo talentInfo = ConfigManager.inst.DB_PlayerTalent.GetCurrentLevelTalentByTalentTreeId(talentTreeInfo.internalId);
        Requirements reqs = ConfigManager.inst.DB_PlayerTalent.GetRequirementsByTalentTreeId(talentTreeInfo.internalId);
        List<long> requireTalentIds = new List<long>();
        if (reqs != null)
        {
			foreach(var req in reqs.requires.Keys)
            {
                long requireTalentId = 0;
				DatabaseTools.UpdateData(req, ref requireTalentId);
                requireTalentIds.Add(requireTalentId);
                SetLine(talentTreeInfo.internalId, requireTalentId, talentInfo != null && DBManager.inst.DB_Talent.IsTalentOwned(requireTalentId));
            }
        }

		if (requireTalentIds.Contains(reqid) && talentInfo == null) 
		{
			StartCoroutine(PlayEffect(0.2f, slot.transform));
		}
    }

	/// <summary>
	/// Waits, then spawns the unlock VFX under the slot and plays the unlock sound.
	/// </summary>
	private IEnumerator PlayEffect(float time, Transform parent)
	{
		yield return new WaitForSeconds(time);
		long vfxhandle = VfxManager.Instance.CreateAndPlay(vfxpath, parent );
		AudioManager.Instance.PlaySound ("sfx_lord_talent_unlock", false);
	}

    /// <summary>
    /// The line pool grows on demand and never shrinks. The line's start comes from the tree entry
    /// of the prerequisite talent.
    /// </summary>
    private void SetLine(long endTalentTreeId, long startTalentId, bool active = false)
    {
        while (panel.usedLineNum >= panel.lines.Count)
        {
            GameObject tempOb = NGUITools.AddChild(panel.linesParent.gameObject, panel.lineOrg.gameObject);
            tempOb.name = string.Format("line_{0}", 100 + panel.lines.Count);
            panel.lines.Add(tempOb.GetComponent<TalentLine>());
            tempOb.SetActive(false);
        }

        TalentTreeInfo startTreeInfo = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(startTalentId).talentTreeInternalId);
        TalentTreeInfo endTreeInfo = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(endTalentTreeId);

        panel.lines[panel.usedLineNum].gameObject.SetActive(true);
        panel.lines[panel.usedLineNum].SetPosition(endTreeInfo.tier, endTreeInfo.row, startTreeInfo.tier, startTreeInfo.row, active);

        panel.usedLineNum++;
    }

    /// <summary>
    /// usedLineNum is reset inside the loop. With no lines yet it is already 0, because SetLine
    /// always grows the pool past it.
    /// </summary>
    private void ClearLine()
    {
        for (int i = 0; i < panel.lines.Count; i++)
        {
            panel.lines[i].gameObject.SetActive(false);
            panel.usedLineNum = 0;
        }
    }

	public void CheckResetButtonState()
	{
		panel.BT_Reset.isEnabled = DBManager.inst.DB_Talent.CanReset ();
	}

    /// <summary>
    /// Sends the selected group as 1-based. Success only shows a toast; the redraw comes from the
    /// data events.
    /// </summary>
    private void OnSlotItemClick()
    {
        var list = Utils.GetAllEquipedItemData(BagType.Hero);
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("group_id",_bar.SelectedIndex + 1);
        RequestManager.inst.SendRequest("Hero:changeSkillGroup", postData, (bool ret, object data) =>
        {
            if(ret)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_talents_quick_talents_success"));
            }
        }, true);
    }

    /// <summary>
    /// A negative level means no VIP level grants the benefit, so no prompt appears. The message
    /// receives the level as parameter "0".
    /// </summary>
    private void OnLockItemClick()
    {
        var level = GetShouldActiveVipLevel();
        if (level < 0)
        {
            return;
        }
        var dict = new Dictionary<string, string>();
        dict.Add("0", GetShouldActiveVipLevel().ToString());
        MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
        param.Title = Utils.XLAT("talent_quick_talents_unlock_title");
        param.Content = ScriptLocalization.GetWithPara("talent_quick_talents_unlock_description", dict, true);
        param.Okay = Utils.XLAT("vip_activate_button");
        param.OkayCallback += Skip2VipView;
        UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
    }

    int GetShouldActiveVipLevel()
    {
         int level = ConfigManager.inst.DB_VIP_Level.GetVipLevelByBenefitId("prop_talent_extra_scheme_value");
         return level;
    }

    /// <summary>
    /// Opens the VIP dialog only for a positive level.
    /// </summary>
    void Skip2VipView()
    {
        var level = GetShouldActiveVipLevel();
        if(level > 0)
        {
            UIManager.inst.OpenDlg("VIP/VipBaseDlg", new VIPBacePopup.Parameter {nextVipLevel = level}, true, true);
        }
    }

    /// <summary>
    /// Starts from one scheme and passes it through the benefit calculation to get the final
    /// allowance.
    /// </summary>
    int GetEquipCanSwitchCount()
    {
        int temp = 1;
        temp = ConfigManager.inst.DB_BenefitCalc.GetFinalData(temp, "calc_talent_extra_scheme");
        return temp;
    }

	public void OnTalentDataChange(long talentId)
	{
        needUpdate = true;
	}

    /// <summary>
    /// Parameterless overload for events that carry no id.
    /// </summary>
    public void OnTalentDataChange()
    {
        needUpdate = true;
    }

    /// <summary>
    /// Only changes to this player's hero trigger a redraw.
    /// </summary>
    public void HeroDataChange(long uid)
    {
        if (uid == PlayerData.inst.uid)
        {
            needUpdate = true;
        }
    }

    /// <summary>
    /// The tabs map to trees 0 to 2.
    /// </summary>
    public void OnTreeTag1Click()
    {
        ChangeTag(0);
    }

    public void OnTreeTag2Click()
    {
        ChangeTag(1);
    }

    public void OnTreeTag3Click()
    {
        ChangeTag(2);
    }

    public void OnTalentSlotClick(long inTalentTreeId)
    {
		// The popup's max-level callback feeds NeedShowEffect.
		TalentEnhanceDlg dlg = UIManager.inst.OpenPopup("Talent/TalentEnhanceDlg", new TalentEnhanceDlg.Parameter { talentTreeId = inTalentTreeId }) as TalentEnhanceDlg;
		dlg.onTalentLvlUpFull += NeedShowEffect;
    }

	/// <summary>
	/// tree is 1-based and is compared in FreshTreeData with treeIndex+1.
	/// </summary>
	private void NeedShowEffect(long internalid, int tree)
	{
		reqid = internalid;
		treeindex = tree;
	}

	/// <summary>
	/// Opens the item popup for the reset shop item, with no callback.
	/// </summary>
	public void OnResetButtonClick()
	{
		ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopData ("shopitem_hero_skill_reset");
		var param = new UseOrBuyAndUseItemPopup.Parameter();
		param.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
		param.callback = null;
		param.titleText = Utils.XLAT("talent_uppercase_reset_points_title");
		param.btnText = Utils.XLAT("talent_reset_points_button");
		UIManager.inst.OpenPopup("UseOrBuyAndUseItemPopup", param);
	}
}

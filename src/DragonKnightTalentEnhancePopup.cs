/*
 * Shows one dragon knight talent tree node in a popup with three sections: locked (lists the
 * talents that unlock it), level-up (current and next benefit with bars and spend buttons) and
 * full level. OnShow stores the tree id from its Parameter and calls Init, which picks the mode,
 * fills the labels and clones slot icons into pool; Reset and OnHide destroy those clones. Both
 * spend buttons post DragonKnight:activeTalent with one or several level ids and disable
 * themselves. ActiveSkillCallBack then either closes the popup or runs Reset and Init to redraw it
 * at the new level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;


using DB;


public class DragonKnightTalentEnhancePopup : UI.Popup
{
    /// <summary>
    /// Full pixel width of the benefit bars; the current and projected benefits are drawn as a
    /// fraction of the max-level benefit times this width.
    /// </summary>
    private const int processMaxLength = 1265;
    public enum DLGType
    {
        LOCK,
        LVLUP,
        FULLLVL
    }
    /// <summary>
    /// Holds every GameObject that Init clones: the shown slot and any requirement icons. Reset
    /// destroys and clears them, so each Init needs a Reset before it or the clones pile up.
    /// </summary>
    private List<GameObject> pool = new List<GameObject>();
    public GameObject lockpart;
    public GameObject lvluppart;
    public GameObject fulllvlpart;
    public UILabel title;
    public UILabel des;
    public DragonKnightTalentSlot talentSlot;
    public GameObject tspos;


    public UILabel curLevel;
    public UILabel nextLevel;
    public UILabel curBenefit;
    public UILabel incBenefit;
    public UISprite curBene;
    public UISprite incBene;
    public GameObject addPointBtn;
    public GameObject addMaxPointBtn;


    public UILabel fullLevel;
    public UILabel fullBenefit;

    public GameObject tspivot;
    public float gapX = 100;

    DLGType curType;

    long curTalentInternalId;

    long curtalentTreeId;
    /// <summary>
    /// Id string of the level one above the current one. Init builds it in level-up mode and
    /// OnSpendPoint reads it; OnMaxSpendPoint overwrites it while walking up the levels.
    /// </summary>
    string nextLevelInternalId;

    /// <summary>
    /// Raised with the max-level talent's internal id and its tree number when a spend request
    /// targets the final level. It fires as soon as the request is sent, before the server answers.
    /// </summary>
    public System.Action<long, int> onTalentLvlUpFull;

    public class Parameter : UI.Popup.PopupParameter
    {
        public long talentTreeId;
    }

    public void OnCloseBtnPressed()
    {
        UI.UIManager.inst.CloseTopPopup();
    }

    /// <summary>
    /// Builds the whole popup for curtalentTreeId. If the tree has no requirements entry it returns
    /// early, and any exception is caught and ignored, so the popup keeps whatever state it had
    /// reached.
    /// </summary>
    void Init()
    {
        try
        {
            ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
            // The node starts locked. An empty requirement list unlocks it, and otherwise owning
            // any one listed talent is enough, because the loop only ever clears the flag. Each
            // requirement's int value is not checked here.
            bool isLock = true;
            Requirements requires = conf.GetRequirementsByTalentTreeId(curtalentTreeId);
            if (requires == null)
            {
                return;
            }
            if (requires.requires.Count == 0)
            {
                isLock = false;
            }
            foreach (KeyValuePair<string, int> element in requires.requires)
            {
                long dpid = 0;
                DatabaseTools.UpdateData(element.Key, ref dpid);
                DragonKnightTalentInfo reqInfo = conf.GetDragonKnightTalentInfo(dpid);
                if (DBManager.inst.DB_DragonKnightTalent.IsTalentOwned(reqInfo.internalId))
                {
                    isLock = false;
                }
            }
            DragonKnightTalentInfo curInfo = conf.GetCurrentLevelTalentByTalentTreeId(curtalentTreeId);
            DragonKnightTalentInfo maxInfo = conf.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);
            // When no level is learned yet, curInfo is null and the max-level entry supplies the
            // ids and tree lookups below.
            DragonKnightTalentInfo info = curInfo;
            if (curInfo == null)
            {
                info = maxInfo;
            }
            curTalentInternalId = info.internalId;
            // Locked takes priority. Full level needs a learned level equal to the max, and
            // everything else, including level 0, is level-up.
            if (isLock)
            {
                curType = DLGType.LOCK;
            }
            else if (curInfo != null && curInfo.level == (maxInfo.level))
            {
                curType = DLGType.FULLLVL;
            }
            else
            {
                curType = DLGType.LVLUP;
            }
            title.text = maxInfo.TitleName;

            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("1", (maxInfo.activeValue1 * 100.0f).ToString());
            para.Add("2", (maxInfo.activeValue2).ToString());
            para.Add("3", (maxInfo.activeValue3 * 100.0f).ToString());
            para.Add("4", (maxInfo.activeBuffRound).ToString());
            if(maxInfo.benefit != null &&maxInfo.benefit.benefits != null && maxInfo.benefit.benefits.Count > 0)
            {
                foreach(var v in maxInfo.benefit.benefits.Values)
                {
                    // Only the first benefit value in enumeration order is used. It is shown as an
                    // absolute percent truncated to one decimal: v = -0.1257 gives (int)125.7 =
                    // 125, then 12.5, then "12.5%".
                    para.Add("benefit_value_1", string.Format("{0}%", (int)(Mathf.Abs(v) * 1000.0f) / 10.0f));
                    break;
                }
            }
            des.text = ScriptLocalization.GetWithPara(maxInfo.Description, para);

            // The template slot is cloned rather than used directly so that Reset can destroy the
            // copy. Clicks are turned off because the copy only serves as a picture.
            GameObject go = Utils.DuplicateGOB(talentSlot.gameObject, this.transform);
            DragonKnightTalentSlot slot = go.GetComponent<DragonKnightTalentSlot>();
            go.transform.localPosition = tspos.transform.localPosition;
            slot.talentTreeId = curtalentTreeId;
            slot.ToggleBoxcollider(false);
            slot.hideTitle = true;

            pool.Add(go);

            // All three sections are hidden first, so a redraw after a level change shows only the
            // new mode.
            lockpart.SetActive(false);
            lvluppart.SetActive(false);
            fulllvlpart.SetActive(false);

            if (curType == DLGType.LOCK)
            {
                lockpart.SetActive(true);
                Dictionary<string, int> reqList = requires.requires;
                List<Vector3> posList = new List<Vector3>();
                // One position per requirement is laid out around tspivot with gapX spacing, so
                // posList[index] matches the order the dictionary is enumerated below.
                Utils.ArrangePosition(tspivot.transform.localPosition, reqList.Count, gapX, 0, out posList);
                int index = 0;
                foreach (KeyValuePair<string, int> element in reqList)
                {
                    // Each requirement icon is cloned from the slot copy made above. It is then
                    // pointed at the required talent's tree and labelled with the required level.
                    GameObject requireIcon = Utils.DuplicateGOB(go.gameObject, tspivot.transform.parent);
                    requireIcon.transform.localPosition = posList[index];
                    long dpid = 0;
                    DatabaseTools.UpdateData(element.Key, ref dpid);
                    DragonKnightTalentInfo requireInfo = conf.GetDragonKnightTalentInfo(dpid);
                    DragonKnightTalentSlot requireSlot = requireIcon.GetComponent<DragonKnightTalentSlot>();
                    requireSlot.talentTreeId = requireInfo.talentTreeInternalId;
                    requireSlot.ToggleBoxcollider(false);
                    requireSlot.hideTitle = true;
                    requireSlot.panel.talentLevel.text = ScriptLocalization.Get("id_lv",true) + requireInfo.level;
                    pool.Add(requireIcon);
                    index++;
                }
            }
            else if (curType == DLGType.LVLUP)
            {
                lvluppart.SetActive(true);
                string internalID = info.ID;
                int curIndex = 0;
                if (curInfo != null)
                {
                    // curIndex is the learned level, or 0 when nothing is learned, so the labels
                    // then read level 0 and level 1.
                    curIndex = conf.GetDragonKnightTalentInfo(internalID).level;
                }
                curLevel.text =  ScriptLocalization.Get("id_lv",true) + curIndex;
                nextLevel.text = ScriptLocalization.Get("id_lv",true) + (curIndex + 1).ToString();



                string curValue = "0";
                PropertyDefinition.FormatType type = PropertyDefinition.FormatType.Invalid;
                // The next-level id is the tree's string ID, an underscore, and curIndex + 1. With
                // curIndex 2 it ends in _3.
                nextLevelInternalId = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(info.talentTreeInternalId).ID + "_" + (curIndex + 1).ToString();
                if (curInfo != null)
                {
                    curValue = conf.GetBenefitByStringId(curInfo.ID);
                    type = conf.GetBenefitTypeByStringId(curInfo.ID);
                }
                else
                {
                    type = conf.GetBenefitTypeByStringId(nextLevelInternalId);
                }
                // Percent benefits are stored as fractions, so 0.15 prints as 15%. Integer
                // benefits print as stored, and any other format type leaves the label text
                // unchanged.
                if (type == PropertyDefinition.FormatType.Percent)
                {
                    float fvalue = 0;
                    DatabaseTools.UpdateData(curValue, ref fvalue);
                    curBenefit.text = fvalue * 100 + "%";
                }
                else if (type == PropertyDefinition.FormatType.Integer)
                {
                    curBenefit.text = curValue;
                }

                string incValue = conf.GetIncreaseBenefitByStringId(nextLevelInternalId);
                if (type == PropertyDefinition.FormatType.Percent)
                {
                    float fvalue = 0;
                    DatabaseTools.UpdateData(incValue, ref fvalue);
                    incBenefit.text = "+" + fvalue * 100 + "%";
                }
                else if (type == PropertyDefinition.FormatType.Integer)
                {
                    incBenefit.text = "+" + incValue;
                }

                string maxValue = conf.GetBenefitByStringId(maxInfo.ID);

                float cvalue = 0, ivalue = 0, mvalue = 0;
                DatabaseTools.UpdateData(curValue, ref cvalue);
                DatabaseTools.UpdateData(incValue, ref ivalue);
                DatabaseTools.UpdateData(maxValue, ref mvalue);


                // Example: current 0.1, increase 0.05 and max 0.5 give widths (int)(0.2 × 1265) =
                // 253 and (int)(0.3 × 1265) = 379. The second bar shows the total after levelling.
                curBene.width = (int)(cvalue / mvalue * processMaxLength);
                incBene.width = (int)((ivalue + cvalue) / mvalue * processMaxLength);

                // Both spend buttons are enabled only while knight data slot 0 holds at least one
                // talent point.
                DragonKnightData temp = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
                if (temp.TalentPoint < 1)
                {
                    addPointBtn.GetComponent<UIButton>().isEnabled = false;
                    addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;
                }
                else
                {
                    addPointBtn.GetComponent<UIButton>().isEnabled = true;
                    addMaxPointBtn.GetComponent<UIButton>().isEnabled = true;
                }

                // The benefit numbers are shown only when the max-level entry's type is 0; the
                // bars are updated either way.
                if (maxInfo.type == 0)
                {
                    curBenefit.gameObject.SetActive(true);
                    incBenefit.gameObject.SetActive(true);
                }
                else
                {
                    curBenefit.gameObject.SetActive(false);
                    incBenefit.gameObject.SetActive(false);
                }
            }
            else if (curType == DLGType.FULLLVL)
            {
                fulllvlpart.SetActive(true);
                fullLevel.text = ScriptLocalization.Get("id_lv",true) + maxInfo.level;
                string maxValue = conf.GetBenefitByStringId(maxInfo.ID);
                PropertyDefinition.FormatType formatType = conf.GetBenefitTypeByStringId(curInfo.ID);

                if (formatType == PropertyDefinition.FormatType.Percent)
                {
                    float fvalue = 0;
                    DatabaseTools.UpdateData(maxValue, ref fvalue);
                    fullBenefit.text = fvalue * 100 + "%";
                }
                else if (formatType == PropertyDefinition.FormatType.Integer)
                {
                    fullBenefit.text = maxValue;
                }
                if (maxInfo.type == 0)
                {
                    fullBenefit.gameObject.SetActive(true);
                }
                else
                {
                    fullBenefit.gameObject.SetActive(false);
                }
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Requests exactly one level, the one in nextLevelInternalId, so it needs Init to have run in
    /// level-up mode. The buttons stay disabled until the callback's Init checks the talent points
    /// again.
    /// </summary>
    public void OnSpendPoint()
    {
        List<long> idList = new List<long>();
        DragonKnightTalentInfo nextLevelInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(nextLevelInternalId);
        idList.Add(nextLevelInfo.internalId);
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("talent_list", idList.ToArray());

        MessageHub.inst.GetPortByAction("DragonKnight:activeTalent").SendRequest(postData, ActiveSkillCallBack, true);
        addPointBtn.GetComponent<UIButton>().isEnabled = false;
        addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;

        ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
        DragonKnightTalentInfo maxInfo = conf.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);
        if (nextLevelInfo != null && nextLevelInfo.level == maxInfo.level && onTalentLvlUpFull != null)
        {
            DragonKnightTalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(maxInfo.talentTreeInternalId);
            onTalentLvlUpFull(maxInfo.internalId, talentTreeInfo.tree);
        }

        
    }

    public void OnMaxSpendPoint()
    {
        DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        if (dkData == null)
        {
            return;
        }
        long ptCount = dkData.TalentPoint;
        ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
        DragonKnightTalentInfo curInfo = conf.GetCurrentLevelTalentByTalentTreeId(curtalentTreeId);
        DragonKnightTalentInfo maxInfo = conf.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);
        int index = 0;
        if (curInfo != null)
        {
            index = conf.GetDragonKnightTalentInfo(curInfo.ID).level;
        }
        int maxIndex = maxInfo.level;
        List<long> idList = new List<long>();
        DragonKnightTalentInfo nextLevelInfo = curInfo;
        // Walks up from the current level, adding one id per point. At level 2 of 5 with 2 points
        // it adds levels 3 and 4 and stops with nextLevelInfo at 4, so the full-level event does
        // not fire; with 3 or more points it reaches 5 and fires. A missing level entry returns
        // before anything is sent.
        while (ptCount > 0 && index!=maxIndex)
        {
            nextLevelInternalId = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(maxInfo.talentTreeInternalId).ID + "_" + (index + 1).ToString();
            nextLevelInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(nextLevelInternalId);
            if(nextLevelInfo == null)
            {
                return;
            }
            idList.Add(nextLevelInfo.internalId);
            ptCount--;
            index++;
        }
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("talent_list", idList.ToArray());

        MessageHub.inst.GetPortByAction("DragonKnight:activeTalent").SendRequest(postData, ActiveSkillCallBack, true);
        addPointBtn.GetComponent<UIButton>().isEnabled = false;
        addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;

        if(nextLevelInfo != null && nextLevelInfo.level == maxInfo.level && onTalentLvlUpFull != null)
        {
            DragonKnightTalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(maxInfo.talentTreeInternalId);
            onTalentLvlUpFull(maxInfo.internalId, talentTreeInfo.tree);
        }
    }

    /// <summary>
    /// Handles the reply to either spend request. A failed reply is ignored and the buttons stay
    /// disabled.
    /// </summary>
    void ActiveSkillCallBack(bool ret, object data)
    {
        if (ret)
        {
            // Unity's overloaded equality makes this true once the popup has been destroyed, so a
            // late reply does nothing.
            if (null == this)
            {
                return;
            }
            ConfigDragonKnightTalent conf = ConfigManager.inst.DB_DragonKnightTalent;
            DragonKnightTalentInfo curInfo = conf.GetCurrentLevelTalentByTalentTreeId(curtalentTreeId);
            DragonKnightTalentInfo maxInfo = conf.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);
            // At max level there is nothing left to spend, so the popup closes; it also closes if
            // no level is learned yet. Otherwise Reset must run before Init so the old clones are
            // gone before new ones are added.
            if ((curInfo != null && curInfo.level == maxInfo.level)|| curInfo==null)
            {
                //close
                UI.UIManager.inst.CloseTopPopup();
            }
            else
            {
                //refresh
                Reset();
                Init();
            }
        }
    }

    void Reset()
    {
        foreach (GameObject go in pool)
        {
            // Detaching takes the clone out of the hierarchy at once, since Destroy only removes
            // it at the end of the frame.
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        pool.Clear();
    }

    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter temp = orgParam as Parameter;
        this.curtalentTreeId = temp.talentTreeId;
        Init();
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Clones are dropped on hide, so the next OnShow starts with an empty pool.
        Reset();
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }
}

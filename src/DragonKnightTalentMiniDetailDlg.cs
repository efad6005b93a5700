/*
 * Shows a small detail panel for one active dragon knight talent and lets the player either use it
 * or jump to the talent tree. Open stores the active-talent id in Data, loads the icon and calls
 * FreshPanel. While the panel is enabled, FreshPanel also runs on every Oscillator second tick, so
 * the running and cooldown timers count down. The action button sends DragonKnight:playTalent when
 * the talent is both owned and listed in the knight's active talents, and animates any resources
 * in the reply; otherwise it opens the talent tree dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using DB;
using UI;

public class DragonKnightTalentMiniDetailDlg : MonoBehaviour
{
    /// <summary>
    /// Keeps the chosen id and its config entry together. Setting TalentActiveId looks up
    /// TalentActiveInfo at once, so the two always match.
    /// </summary>
    protected class Data
    {
        private int _talentInternalId;

        public int TalentActiveId
        {
            get
            {
                return _talentInternalId;
            }
            set
            {
                _talentInternalId = value;
                TalentActiveInfo = ConfigManager.inst.DB_DragonKnightTalentActive.GetItem(_talentInternalId);
            }
        }

        public DragonKnightTalentActiveInfo TalentActiveInfo { get; private set; }
    }

    [System.Serializable]
    protected class Panel
    {
        public UITexture icon;
        public Transform lockIcon;
        public UILabel title;
        public UILabel noSkillWarning;
        public UILabel skillActive;
        public UILabel skillCoolDown;
        public UILabel skilLDes;
        public UILabel activeSkillText;
        public UIButton BT_close;
        public UIButton BT_activeSkill;
    }

    /// <summary>
    /// Shape of the playTalent reply; each skill_data pair is passed to the rewards animator.
    /// </summary>
    public class ResData
    {
        public Dictionary<string, int> skill_data;
    }

    [SerializeField] private Panel panel;
    private Data _data = new Data();
    public void OnEnable()
    {
        // Removing before adding keeps a single subscription when the object is enabled more than
        // once.
        Oscillator.Instance.secondEvent -= OnSecond;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public void OnDisable()
    {
        // IsAvailable is checked so that disabling during shutdown does not touch an Oscillator
        // that is already gone.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }

    /// <summary>
    /// Does nothing until Open sets a non-zero id. tl is the talent's entry in the knight's active
    /// talents and td is the owned talent record; the panel counts as unlocked only when both
    /// exist.
    /// </summary>
    public void FreshPanel()
    {
        if (_data.TalentActiveId != 0)
        {
            DragonKnightData data = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
            if (data != null)
            {
                var tl = data.activeTalents.GetTalent(_data.TalentActiveInfo.talentId);
                var td = DBManager.inst.DB_DragonKnightTalent.Get(_data.TalentActiveInfo.talentId);
                DragonKnightTalentInfo dragonKnightTalentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(_data.TalentActiveInfo.talentId);
                if (dragonKnightTalentInfo != null)
                {
                    panel.title.text = dragonKnightTalentInfo.LocName;
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("1", (dragonKnightTalentInfo.activeValue1 * 100.0f).ToString());
                    para.Add("2", (dragonKnightTalentInfo.activeValue2).ToString());
                    para.Add("3", (dragonKnightTalentInfo.activeValue3 * 100.0f).ToString());
                    para.Add("4", (dragonKnightTalentInfo.activeBuffRound).ToString());
                    if (dragonKnightTalentInfo.benefit != null && dragonKnightTalentInfo.benefit.benefits != null && dragonKnightTalentInfo.benefit.benefits.Count > 0)
                    {
                        foreach (var v in dragonKnightTalentInfo.benefit.benefits.Values)
                        {
                            // Only the first benefit value is used, absolute and truncated to one
                            // decimal: 0.0456 becomes (int)45.6 = 45, then 4.5%.
                            para.Add("benefit_value_1", string.Format("{0}%", (int)(Mathf.Abs(v) * 1000.0f) / 10.0f));
                            break;
                        }
                    }


                    panel.skilLDes.text = ScriptLocalization.GetWithPara(dragonKnightTalentInfo.Description, para);
                }
                // The button is enabled again on every refresh. The running and cooldown branches
                // below disable it again each second while they apply.
                panel.BT_activeSkill.isEnabled = true;
                // The label depends on ownership alone: an unowned talent offers a go-to action
                // and an owned one an activate action.
                if (td == null)
                {
                    panel.activeSkillText.text = Utils.XLAT("talent_active_skill_go_to_button");

                }
                else
                {
                    panel.activeSkillText.text = Utils.XLAT("talent_active_skill_activate_button");
                }

                if (tl != null && td != null)
                {
                    panel.lockIcon.gameObject.SetActive(false);
                    panel.noSkillWarning.gameObject.SetActive(false);
                    if (tl != null)
                    {
                        // A non-zero JobId looks up the running job and shows its remaining time
                        // instead of any cooldown.
                        if (tl.JobId != 0) //如果是加速中，显示加速中字样
                        {
                            panel.skillActive.gameObject.SetActive(true);
                            panel.skillCoolDown.gameObject.SetActive(false);
                            var job = JobManager.Instance.GetJob(tl.JobId);
                            panel.skillActive.text = Utils.FormatTime(job.LeftTime(), false, false, true);
                            panel.BT_activeSkill.isEnabled = false;
                        }
                        else //如果没有处于技能加速过程中，检测是否处于CoolDown过程。
                        {
                            panel.skillActive.gameObject.SetActive(false);
                            // ActiveTime is the server timestamp at which the talent can be used
                            // again. If it is 90 seconds ahead, a 90-second countdown is shown.
                            if (tl.ActiveTime > NetServerTime.inst.ServerTimestamp) //有冷却时间
                            {
                                panel.skillCoolDown.gameObject.SetActive(true);
                                panel.skillCoolDown.text = Utils.FormatTime(tl.ActiveTime - NetServerTime.inst.ServerTimestamp, false, false, true);
                                panel.BT_activeSkill.isEnabled = false;
                            }
                            else //没有冷却时间
                            {
                                panel.skillCoolDown.gameObject.SetActive(false);
                            }
                        }
                    }
                    else //老code中有这样复杂的逻辑是不太正常的。
                    {
                        panel.noSkillWarning.gameObject.SetActive(true);
                        panel.skillActive.gameObject.SetActive(false);
                        panel.skillCoolDown.gameObject.SetActive(false);
                    }
                    GreyUtility.Normal(panel.icon.gameObject);
                }
                else
                {
                    // Locked state: the lock icon and warning are shown, both timers hidden and
                    // the icon greyed.
                    panel.lockIcon.gameObject.SetActive(true);
                    panel.noSkillWarning.gameObject.SetActive(true);
                    panel.skillActive.gameObject.SetActive(false);
                    panel.skillCoolDown.gameObject.SetActive(false);
                    GreyUtility.Grey(panel.icon.gameObject);
                }
            }
        }
    }

    public void Open(int talentActiveId)
    {
        // The object is activated before the id is set, so OnEnable subscribes to the second tick
        // before the first refresh.
        gameObject.SetActive(true);
        _data.TalentActiveId = talentActiveId;
        DragonKnightTalentInfo dragonKnightTalentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(_data.TalentActiveInfo.talentId);
        if (dragonKnightTalentInfo != null)
        {
            // The icon texture is built here and released in Close, so each Open should be paired
            // with a Close.
            BuilderFactory.Instance.HandyBuild(panel.icon, dragonKnightTalentInfo.imagePath, null, true);
        }
        FreshPanel();
    }

    public void Close()
    {
        BuilderFactory.Instance.Release(panel.icon);
        gameObject.SetActive(false);
    }

    public void OnSecond(int serverTime)
    {
        FreshPanel();
    }

    public void OnActiveButtonClick()
    {

        DragonKnightData data = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        if (data == null)
        {
            return;
        }
        var tl = data.activeTalents.GetTalent(_data.TalentActiveInfo.talentId);
        var td = DBManager.inst.DB_DragonKnightTalent.Get(_data.TalentActiveInfo.talentId);

        // Uses the same ownership test as FreshPanel. A talent that passes goes to the server;
        // anything else sends the player to the tree.
        if (tl != null && td != null)
        {
            RequestManager.inst.SendRequest("DragonKnight:playTalent",
                Utils.Hash("uid", PlayerData.inst.uid, "talent_id", _data.TalentActiveInfo.talentId), (bool ret, object obj) =>
                {
                    // The reply object is turned back into JSON and read as ResData. Earlier
                    // reward animations are cleared before each skill_data entry is queued and
                    // collected.
                    string str = Utils.Object2Json(obj);
                    ResData resData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<ResData>(str);
                    if (resData != null && resData.skill_data != null)
                    {
                        RewardsCollectionAnimator.Instance.Clear();

                        foreach (var kvp in resData.skill_data)
                        {
                            var rrid = RewardsCollectionAnimator.Instance.GetRRID(kvp);
                            RewardsCollectionAnimator.Instance.Ress.Add(rrid);
                        }

                        RewardsCollectionAnimator.Instance.CollectResource(true);
                    }
                }, true);
        }
        else
        {
            //gotoTree dragon knight talent
            DragonKnightTalentInfo talentInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(_data.TalentActiveInfo.talentId);
            DragonKnightTalentTreeInfo talentTreeInfo = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(talentInfo.talentTreeInternalId);
            // Tree numbers start at 1 and the dialog index at 0, so tree 2 opens index 1. The mini
            // talent bar is then hidden through the public HUD.
            UIManager.inst.OpenDlg("DragonKnight/DragonKnightTalentTreeDlg", new DragonKnightTalentTreeDlg.Parameter() { index = talentTreeInfo.tree - 1 }, true, true, true);
            UIManager.inst.publicHUD.talentMiniDlg.Hide();
        }
    }

    public void OnCloseButtonClick()
    {
        Close();
    }

    /// <summary>
    /// Binds every Panel field by child path. A missing child makes transform.Find return null and
    /// .gameObject throw.
    /// </summary>
    public void Reset()
    {

        GameObject go = transform.Find("Dialog_Small_S/Title_Label").gameObject;
        panel.title = go.GetComponent<UILabel>();

        go = transform.Find("icon/SkillTexture").gameObject;
        panel.icon = go.GetComponent<UITexture>();

        go = transform.Find("icon/LockIcon").gameObject;
        panel.lockIcon = go.transform;

        go = transform.Find("NoSkillWarning").gameObject;
        panel.noSkillWarning = go.GetComponent<UILabel>();


        go = transform.Find("SkillActiving").gameObject;
        panel.skillActive = go.GetComponent<UILabel>();

        go = transform.Find("SkillCoolDown").gameObject;
        panel.skillCoolDown = go.GetComponent<UILabel>();

        go = transform.Find("SkillDiscription").gameObject;
        panel.skilLDes = go.GetComponent<UILabel>();

        go = transform.Find("Btn_Close").gameObject;
        panel.BT_close = go.GetComponent<UIButton>();

        go = transform.Find("Btn_Active").gameObject;
        panel.BT_activeSkill = go.GetComponent<UIButton>();

        go = transform.Find("Btn_Active/Label").gameObject;
        panel.activeSkillText = go.GetComponent<UILabel>();
    }

    static System.Action<bool, object> cep;
}

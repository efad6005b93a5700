/*
 * Row in an alliance war group list showing one alliance's name, scaled score, ore, score rate,
 * kingdom and rank. FeedData stores the group data and redraws; the three-argument form also sets
 * the rank and whether the ranking is final. Selecting a row through Select shows either a
 * return-home button or an enter-kingdom button, depending on the player's home world. Clicks on
 * the row and its buttons go to the public onSelectedHandler, onEnterBtnClicked and
 * onBackBtnClicked actions, with this row as the argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class GroupItemRender : MonoBehaviour
{
    private const string ENTER_LOC = "id_goto_foreign_country";
    private const string BACK_LOC = "id_uppercase_return_home";
    private const string SCORE_PRE = "alliance_warfare_match_ranking_status";
    private const string MINE_PRE = "alliance_war_mine_name";
    private const string CURRENT_POS = "alliance_warfare_troops_location_now";
    private const string ICON_NO_PATH = "Texture/LeaderboardIcons/icon_no";
    /// <summary>
    /// Ranks up to this value get an icon texture; higher ranks are shown as text.
    /// </summary>
    private const int MAX_ICON_LEVEL = 3;

    public UILabel kingdomName;
    public UILabel allianceName;
    public UILabel score;
    public GameObject selected;
    public GameObject selfSymbol;
    public AllianceSymbol allianceSymbol;
    //排行图标
    public UITexture rankNum;
    //返回家园地图
    public UIButton backBtn;
    //进入别的国家
    public UIButton enterBtn;
    public UILabel backLabel;
    public UILabel enterLabel;

    public UISprite color;
    /// <summary>
    /// 排名文字显示
    /// </summary>
    public UILabel rankText;
    public UILabel currentPos;

    public UILabel mineCount;
    public UILabel speedLabel;

    public GameObject rootSuccess;

    AllianceGroupData groupData;
    private int rank;
    /// <summary>
    /// Ranks are shown only when this is true; otherwise both rank widgets are hidden.
    /// </summary>
    private bool isCompleteState;
    private bool delegatesInited;

    public AllianceGroupData GroupData
    {
        get
        {
            return groupData;
        }
    }

    /// <summary>
    /// The one-argument form keeps rank and isCompleteState from the previous call.
    /// </summary>
    public void FeedData(AllianceGroupData data)
    {
        groupData = data;

        // Null data is stored, but nothing is redrawn.
        if (null == groupData)
        {
            return;
        }

        // The success marker is cleared on every feed, so SetSuccess must be called after FeedData
        // to show it.
        if (rootSuccess)
        {
            rootSuccess.SetActive(false);
        }

        // Click delegates are added only on the first call, so feeding the same row again keeps
        // one handler per click.
        InitDelegate();
        UpdateUI();
    }

    public void FeedData(AllianceGroupData data, int rank, bool isCompleteState)
    {
        this.rank = rank;
        this.isCompleteState = isCompleteState;
        FeedData(data);
    }

    public void SetSuccess(bool successed)
    {
        if (rootSuccess)
        {
            rootSuccess.SetActive(successed);
        }
    }

    void InitDelegate()
    {
        if (delegatesInited)
        {
            return;
        }
        delegatesInited = true;
        EventDelegate.Add(enterBtn.onClick, delegate ()
        {
            OnEnterBtnPressedHandler();
        });
        EventDelegate.Add(backBtn.onClick, delegate ()
        {
            OnBackBtnPressedHandler();
        });
    }

    void UpdateUI()
    {
        allianceName.text = string.Format("[{0}]{1}", groupData.acronym, groupData.name);

        Dictionary<string, string> para = new Dictionary<string, string>();
        double factor = 0;
        // Config key for the score factor. The anniversary key replaces it while PeakednessBattle
        // is open, and the same key supplies the scale for the rate in speedLabel.
        string key = "alliance_warfare_score_per_ore";
        if (ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            key = "anniversary_2_alliance_warfare_score_per_ore";
        }

        var data = ConfigManager.inst.DB_GameConfig.GetData(key);
        if(data != null)
        {
            factor = data.Value;
        }

        // The displayed score is the raw score times the factor, rounded to a whole number: score
        // 1234 with factor 0.5 shows 617. A missing config entry leaves the factor at 0, so the
        // score reads 0.
        para.Add("0", Math.Round(groupData.score * factor, 0).ToString());
        string rankedPoints = ScriptLocalization.GetWithPara(SCORE_PRE, para);
        score.text = rankedPoints;

        para.Clear();
        para.Add("0", groupData.ore.ToString());
        mineCount.text = ScriptLocalization.GetWithPara(MINE_PRE, para);

        if (speedLabel != null)
        {
            AllianceWarActivityData.AllianceWarState state = ActivityManager.Intance.allianceWar.GetAllianceWarState();
            // The rate appears only while the alliance war is open. It is ore times the config
            // scale, truncated to a long, over the settlement frequency. For example, ore 10,
            // scale 0.5 and frequency 60 show (+5/60 followed by the seconds label).
            bool show = (state == AllianceWarActivityData.AllianceWarState.Opened);
            speedLabel.gameObject.SetActive(show);
            if(show)
            {
                long scoreSpeed = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_score_settlement_frequency");
                double scale = ConfigManager.inst.DB_GameConfig.GetDoubleValue(key);
                speedLabel.text = string.Format("(+{0}/{1}{2})", (long)(groupData.ore * scale), scoreSpeed, Utils.XLAT("id_sec"));
            }
        }
        allianceSymbol.SetSymbols(groupData.symbol_code);
        if (IsSelfAlliance())
        {
            selfSymbol.SetActive(true);
        }
        else
        {
            selfSymbol.SetActive(false);
        }
        kingdomName.text = string.Format("{0} #{1}", Utils.XLAT("id_kingdom"), groupData.world_id.ToString());

        // current_world_id is the kingdom the player is in now, unlike world_id, the home kingdom
        // used in UpdateButtonState.
        if (PlayerData.inst.userData.current_world_id == groupData.world_id)
        {
            currentPos.gameObject.SetActive(true);
            currentPos.text = string.Format("({0})", Utils.XLAT(CURRENT_POS));
            color.gameObject.SetActive(true);
        }
        else
        {
            currentPos.gameObject.SetActive(false);
            color.gameObject.SetActive(false);
        }

		if (isCompleteState)
		{
			// Example: rank 2 loads ICON_NO_PATH followed by 2, while rank 7 shows the text 7.
			if (rank <= MAX_ICON_LEVEL)
			{
				rankText.gameObject.SetActive(false);
				rankNum.gameObject.SetActive(true);
				BuilderFactory.Instance.HandyBuild(rankNum, ICON_NO_PATH + rank.ToString(), null, true);
			}
			else
			{
				rankNum.gameObject.SetActive(false);
				rankText.gameObject.SetActive(true);
				rankText.text = rank.ToString();
			}
		}
		else
		{
			rankNum.gameObject.SetActive(false);
			rankText.gameObject.SetActive(false);
		}
	}

    bool IsSelfAlliance()
    {
        bool selfAlliance = false;
        if (groupData.alliance_id == PlayerData.inst.userData.allianceId)
        {
            selfAlliance = true;
        }
        return selfAlliance;
    }

    /// <summary>
    /// Write-only. True shows the highlight and the button that matches the group's kingdom; false
    /// hides both buttons.
    /// </summary>
    public bool Select
    {
        set
        {
            NGUITools.SetActive(selected, value);
            if (value)
            {
                UpdateButtonState();
            }
            else
            {
                backBtn.gameObject.SetActive(false);
                enterBtn.gameObject.SetActive(false);
            }
        }
    }

    void UpdateButtonState()
    {
        // The home kingdom gets the return button and any other kingdom gets the enter button.
        if (groupData.world_id == PlayerData.inst.userData.world_id)
        {   //home
            backBtn.gameObject.SetActive(true);
            backLabel.text = Utils.XLAT(BACK_LOC);
            enterBtn.gameObject.SetActive(false);
        }
        else
        {   //foreign country
            backBtn.gameObject.SetActive(false);
            enterBtn.gameObject.SetActive(true);
            enterLabel.text = Utils.XLAT(ENTER_LOC);
            UpdateEnterBtnState();
        }
    }

    void UpdateEnterBtnState()
    {
        // Entering is disabled for the kingdom the player is already in.
        if (groupData.world_id == PlayerData.inst.userData.current_world_id)
        {
            enterBtn.isEnabled = false;
        }
        else
        {
            enterBtn.isEnabled = true;
        }
    }

    /// <summary>
    /// Passes this row to the selection handler if one is set.
    /// </summary>
    public void OnClick()
    {
        if(onSelectedHandler != null)
            onSelectedHandler(this);
    }

    void OnEnterBtnPressedHandler()
    {
        if (onEnterBtnClicked != null)
            onEnterBtnClicked(this);
    }

    void OnBackBtnPressedHandler()
    {
        if (onBackBtnClicked != null)
            onBackBtnClicked(this);
    }

    public System.Action<GroupItemRender> onSelectedHandler;
    public System.Action<GroupItemRender> onEnterBtnClicked;
    public System.Action<GroupItemRender> onBackBtnClicked;
}

/*
 * Shows one alliance in a diplomacy search list and lets the player move it between three states
 * through a tab bar. SetDetails must run first: it stores the alliance's values and callback,
 * fills the labels, selects the tab that matches the diplomacy bit flags and subscribes
 * OnTabSelected. Picking a tab opens that state's confirm popup; confirming reports the new state
 * through the stored callback, while cancelling moves the tabs back to the last known state.
 * OnInfo requests the alliance's full details and opens a view dialog on success.
 */
using System;
using System.Collections;
using UnityEngine;

public class AllianceDiplomacySearchItem : MonoBehaviour
{
    /// <summary>
    /// Declared in the same order as the tab indices used below: 0 friend, 1 neutral, 2 enemy.
    /// </summary>
    public enum DiplomacyAction
    {
        FRIEND,
        NEUTRAL,
        ENEMY,
    }

    public UISprite mAllianceIcon;
    public UILabel mAllianceName;
    public UILabel mAllianceMemeberCount;
    public UILabel mAllianceGiftLevel;
    public PageTabsMonitor mTabs;
    public AllianceDiplomacyEnemyPopup mMakeEnemyPopup;
    public AllianceDiplomacyFriendPopup mMakeFriendPopup;
    public AllianceDiplomacyNeutralPopup mMakeNeutralPopup;
    public UILabel mFriendBtnLabel;
    /// <summary>
    /// Set from bit 4 of the diplomacy flags; while true, picking the friend tab opens no popup.
    /// </summary>
    public bool mPendingFriend = false;
    public GameObject mFriendBtn;
    public GameObject mNeutralBtn;
    public GameObject mEnemyBtn;
    private Action<long, DiplomacyAction> onStateChanged;
    private long m_AllianceID = -1;
    private string m_Tag;
    private string m_Name;
    private long m_Power;
    private long m_MemberCount;
    private long m_MemberLimit;
    private long m_GiftPoints;
    private long m_Symbol;
    /// <summary>
    /// Tab index (0 to 2) chosen from the diplomacy flags in SetDetails, used by the cancel methods
    /// to undo a tab change; -1 until SetDetails runs.
    /// </summary>
    private int m_LastDiplomacyState = -1;

    public long allianceId
    {
        get 
        {
            return m_AllianceID;
        }
    }

    /// <summary>
    /// Can be called again on the same item, so the handler is removed first and added back at the
    /// end, leaving one subscription and keeping the tab changes made here out of OnTabSelected.
    /// </summary>
    public void SetDetails(long ID, long allianceSymbol,string allianceName, string allianceTag,long memberCount,long maxMemberCount,long giftPoints, long power,long level, float levelPercent, long diplomacy, Action<long, DiplomacyAction> onStateChanged)
    {
        mTabs.onTabSelected -= OnTabSelected;

        m_AllianceID = ID;
        m_Tag = allianceTag;
        m_Name = allianceName;
        m_Power = power;
        m_MemberCount = memberCount;
        m_MemberLimit = maxMemberCount;
        m_GiftPoints = giftPoints;
        m_Symbol = allianceSymbol;
        this.onStateChanged = onStateChanged;

        mAllianceIcon.spriteName = "shield_" + allianceSymbol.ToString();
        mAllianceName.text = string.Format("({0}) {1}", allianceTag, allianceName);
        mAllianceMemeberCount.text = Utils.XLAT("MEMBERS") + ": " + memberCount.ToString() + " / " + maxMemberCount.ToString();
        int giftLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints(giftPoints);
        mAllianceGiftLevel.text = Utils.XLAT("GIFT LEVEL") + ": " + giftLevel;

        // Bit 1 wins over bit 2, and neither set means neutral; for example diplomacy 3 selects
        // tab 0, diplomacy 0 selects tab 1.
        if ((diplomacy & 1) > 0)
        {
            mTabs.SetCurrentTab(0, true);
            m_LastDiplomacyState = 0;
            mFriendBtnLabel.text = "FRIEND";
            UIButton button = mFriendBtn.GetComponent<UIButton>();
            button.isEnabled = true;
        }
        else if ((diplomacy & 2) > 0)
        {
            mTabs.SetCurrentTab(2, true);
            m_LastDiplomacyState = 2;
        }
        else
        {
            mTabs.SetCurrentTab(1, true);
            m_LastDiplomacyState = 1;
        }

        // Checked apart from the state bits, so it overrides the friend label set above: diplomacy
        // 5 selects tab 0 but shows "WAITING" with the friend button disabled.
        if ((diplomacy & 4) > 0)
        {
            mPendingFriend = true;
            mFriendBtnLabel.text = "WAITING";
            UIButton button = mFriendBtn.GetComponent<UIButton>();
            button.isEnabled = false;

        }
        else
        {
            mPendingFriend = false;
            mFriendBtnLabel.text = "FRIEND";
            UIButton button = mFriendBtn.GetComponent<UIButton>();
            button.isEnabled = true;
        }
        mTabs.onTabSelected += OnTabSelected;
        // Only a member whose title is Highlord keeps the tab buttons; for every other member they
        // are hidden.
        DB.AllianceData my_alliance = DB.DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        DB.AllianceMemberData memberdata = my_alliance.members.Get(PlayerData.inst.uid);
        if (memberdata.title != DB.AllianceTitle.Highlord)
        {
            mTabs.HideAllButtons();
        }
    }

    /// <summary>
    /// Each case hands the popup this item's icon and name plus a confirm and a cancel handler from
    /// this class.
    /// </summary>
    private void OnTabSelected(int index)
    {
        switch (index)
        {
            case 0:
                if (!mPendingFriend)
                {
                    mMakeFriendPopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnFriendBtnPressed, CancelFriendPopup);
                    mMakeFriendPopup.gameObject.SetActive(true);
                }

                break;
            case 1:

                mMakeNeutralPopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnNeutralBtnPressed, CancelNeutralPopup);
                mMakeNeutralPopup.gameObject.SetActive(true);
                break;
            case 2:
                mMakeEnemyPopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnEnemyBtnPressed, CancelEnemyPopup);
                mMakeEnemyPopup.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// The popup is closed even when no callback was set, in which case nothing is reported.
    /// </summary>
    public void OnFriendBtnPressed()
    {
        mMakeFriendPopup.gameObject.SetActive(false);
        if (onStateChanged != null)
            onStateChanged(m_AllianceID, DiplomacyAction.FRIEND);
    }

    public void OnNeutralBtnPressed()
    {
        mMakeNeutralPopup.gameObject.SetActive(false);
        if (onStateChanged != null)
        {
            // The pending flag and friend label are reset only when a callback exists to report
            // the change.
            mPendingFriend = false;
            mFriendBtnLabel.text = "FRIEND";
            onStateChanged(m_AllianceID, DiplomacyAction.NEUTRAL);
        }
    }

    public void OnEnemyBtnPressed()
    {
        mMakeEnemyPopup.gameObject.SetActive(false);
        if (onStateChanged != null)
        {
            mPendingFriend = false;
            mFriendBtnLabel.text = "FRIEND";
            onStateChanged(m_AllianceID, DiplomacyAction.ENEMY);
        }
    }

    /// <summary>
    /// Passes false where SetDetails passes true when it selects the tab.
    /// </summary>
    public void CancelEnemyPopup()
    {
        mMakeEnemyPopup.gameObject.SetActive(false);
        mTabs.SetCurrentTab(m_LastDiplomacyState, false);
    }

    public void CancelFriendPopup()
    {
        mMakeFriendPopup.gameObject.SetActive(false);
        mTabs.SetCurrentTab(m_LastDiplomacyState, false);
    }

    public void CancelNeutralPopup()
    {
        mMakeNeutralPopup.gameObject.SetActive(false);
        mTabs.SetCurrentTab(m_LastDiplomacyState, false);
    }

    /// <summary>
    /// The dialog reads the alliance from the local alliance table by ID rather than from the reply
    /// object.
    /// </summary>
    public void OnInfo()
    {
        
        Hashtable data = new Hashtable();
        data["alliance_id"] = m_AllianceID;
        MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(data, (bool ret, object d) =>
        {
            if (ret) {
                AllianceJoinAndApplyDialog.Parameter param = new AllianceJoinAndApplyDialog.Parameter();
                param.allianceData = DB.DBManager.inst.DB_Alliance.Get(m_AllianceID);
                // A player who already has an alliance (ID above 0) gets a view-only dialog.
                param.justView = (PlayerData.inst.allianceId > 0);                
                UI.UIManager.inst.OpenDlg("Alliance/AllianceJoinAndApplyDialog", param, true, true, true);
            }
        }, true);

    }
}

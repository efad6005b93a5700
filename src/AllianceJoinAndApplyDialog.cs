/*
 * Shows the alliance passed in Parameter. OnShow copies the alliance and the view flag, then
 * UpdateUI fills the banner and labels. The join button shows only outside view mode for a player
 * without an alliance, and is disabled once an application was sent. OnJoinClick opens the
 * application popup for a private alliance or joins an open one at once; the members button opens
 * the member list.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// An alliance's page ("Alliance/AllianceJoinAndApplyDialog"): banner, name and tag, level, power,
/// members, language, leader and public message. A player without an alliance may join an open one
/// or apply to a private one (with a message); in view mode only the page and the member list show.
/// </summary>
public class AllianceJoinAndApplyDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public AllianceData allianceData;

        /// <summary>
        /// Only look: no join or apply.
        /// </summary>
        public bool justView;
    }

    public AllianceSymbol m_Symbol;
    public UILabel m_Name;
    public UILabel m_Level;
    public UILabel m_Power;
    public UILabel m_Members;
    public UILabel m_Language;
    public UILabel m_Leader;
    public UILabel m_PublicMessage;
    public UILabel m_Requirement;
    public UIButton m_JoinButton;
    public UILabel m_JoinLabel;
    public UIButton m_MembersButton;

    private AllianceData _alliance;
    private bool _justView;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // Without a Parameter the previous alliance and flag stay; with no alliance at all
        // UpdateUI shows nothing.
        if (param != null)
        {
            _alliance = param.allianceData;
            _justView = param.justView;
        }
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (_alliance == null)
        {
            return;
        }
        if (m_Symbol != null)
        {
            m_Symbol.SetSymbols(_alliance.allianceSymbolCode);
        }
        SetText(m_Name, _alliance.allianceFullName);
        SetText(m_Level, _alliance.allianceLevel.ToString());
        SetText(m_Power, Utils.FormatThousands(_alliance.power.ToString()));
        SetText(m_Members, string.Format("{0}/{1}", _alliance.memberCount, _alliance.memberMax));
        SetText(m_Language, Language.Instance.GetLanguageName(_alliance.language));
        // The leader comes from the user table by creatorId; a user not in the table leaves the
        // label empty.
        UserData leader = _alliance.creatorId > 0 ? DBManager.inst.DB_User.Get(_alliance.creatorId) : null;
        SetText(m_Leader, leader != null ? leader.userName : string.Empty);
        SetText(m_PublicMessage, _alliance.publicMessage);
        if (m_Requirement != null)
        {
            // Placeholders "0" and "1" take the level and power limits. The sentence shows when
            // either limit is above 0, e.g. level 5 with power 0 shows both numbers.
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", _alliance.levelLimit.ToString());
            para.Add("1", Utils.FormatThousands(_alliance.powerLimit.ToString()));
            m_Requirement.text = _alliance.levelLimit > 0 || _alliance.powerLimit > 0
                ? ScriptLocalization.GetWithPara("alliance_join_requirement_description", para, true)
                : string.Empty;
        }

        bool canJoin = !_justView && PlayerData.inst.allianceId == 0;
        if (m_JoinButton != null)
        {
            NGUITools.SetActive(m_JoinButton.gameObject, canJoin);
            // An alliance already applied to keeps the button visible but disabled.
            m_JoinButton.isEnabled = canJoin && !DBManager.inst.DB_AllianceInviteApply.IsApplied(_alliance.allianceId);
        }
        // isPirvate picks "apply" or "join" for the label, even when the button is hidden.
        SetText(m_JoinLabel, ScriptLocalization.Get(_alliance.isPirvate ? "alliance_uppercase_apply" : "alliance_uppercase_join", true));
    }

    /// <summary>
    /// Joins an open alliance at once; a private one gets an application with a message.
    /// </summary>
    public void OnJoinClick()
    {
        // Membership may have changed since UpdateUI, so it is checked again on the tap.
        if (_alliance == null || PlayerData.inst.allianceId != 0)
        {
            return;
        }
        if (_alliance.isPirvate)
        {
            UIManager.inst.OpenPopup("Alliance/AllianceApplication", new AllianceApplication.Parameter { allianceId = _alliance.allianceId });
            return;
        }
        // The local copy lets the callback name the alliance that was joined, even if the dialog
        // shows another one by then.
        AllianceData alliance = _alliance;
        AllianceManager.Instance.JoinAlliance(alliance.allianceId, (ret, data) =>
        {
            if (!ret)
            {
                return;
            }
            Dictionary<string, string> para = new Dictionary<string, string>();
            para["Alliance_Name"] = alliance.allianceName;
            // The toast names the alliance through the "Alliance_Name" placeholder.
            ToastManager.Instance.AddToast("BASIC_TOAST", new ToastArgs(ConfigManager.inst.DB_Toast.GetData("toast_alliance_join"), para));
            UIManager.inst.CloseDlg(null);
        });
    }

    public void OnMembersClick()
    {
        if (_alliance == null)
        {
            return;
        }
        UIManager.inst.OpenDlg("Alliance/AllianceOtherMemberDialog", new AllianceOtherMemberDialog.Parameter { allianceData = _alliance }, true, true, true);
    }

    public void OnBackButtonClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    /// <summary>
    /// Labels not linked in the dialog are skipped; null text is shown as empty.
    /// </summary>
    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text ?? string.Empty;
        }
    }
}

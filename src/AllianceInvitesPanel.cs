/*
 * Row that shows one alliance's summary and reports button presses to subscribers as that
 * alliance's id. SetDetails must run first, because until then every callback receives -1.
 */
using System;
using UnityEngine;
using I2.Loc;

public class AllianceInvitesPanel : MonoBehaviour
{
    public UISprite mAllianceIcon;
    public UILabel mAllianceTAG;
    public UILabel mAllianceName;
    public UILabel mAllianceLevel;
    public UILabel mMembers;
    public UILabel mAlliancePower;
    public UILabel mAllianceGiftLevel;
    public UILabel mMessage;

    /// <summary>
    /// Each callback is optional; a press with no subscriber does nothing.
    /// </summary>
    public Action<long> onInviteAcceptPressed;
    public Action<long> onInviteDenyPressed;
    public Action<long> onRevokeBtnPressed;
    public Action<long> onMessageBtnPressed;

    private long _allianceID = -1;

    public void SetDetails(long allianceID, long allianceIcon, string tag,
        string name, long level, long members, long maxMembers,
        long power, int giftLevel, string message)
    {
        _allianceID = allianceID;
        // The icon number picks the sprite by suffix, e.g. icon 3 gives "shield_3".
        mAllianceIcon.spriteName = "shield_" + allianceIcon.ToString();
        mAllianceTAG.text = "(" + tag + ")";
        mAllianceName.text = name;
        mAllianceLevel.text = ScriptLocalization.Get("id_level") + " " + level.ToString();
        // Members are shown as current/maximum after the localized label, e.g. 12 of 50 gives
        // "...12/50".
        mMembers.text = ScriptLocalization.Get("alliance_members") + members.ToString() + "/" + maxMembers.ToString();
        mAlliancePower.text = Utils.FormatThousands(power.ToString());
    }

    public long GetID()
    {
        return _allianceID;
    }

    public void OnAcceptBtnPressed()
    {
        if (onInviteAcceptPressed != null)
        {
            onInviteAcceptPressed(_allianceID);
        }
    }

    public void OnDenyBtnPressed()
    {
        if (onInviteDenyPressed != null)
        {
            onInviteDenyPressed(_allianceID);
        }
    }

    public void OnRevokeBtnPressed()
    {
        if (onRevokeBtnPressed != null)
        {
            onRevokeBtnPressed(_allianceID);
        }
    }

    public void OnMessageBtnPressed()
    {
        if (onMessageBtnPressed != null)
        {
            onMessageBtnPressed(_allianceID);
        }
    }
}

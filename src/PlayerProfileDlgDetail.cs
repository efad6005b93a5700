/*
 * Shows a player's profile for the uid in its Parameter, or for the local player when none is
 * given. OnShow draws at once from whatever user data is cached, then asks the server for fresh
 * basic info and redraws when it arrives. The button handlers act on the shown uid: mail, adding
 * or removing the contact, block, title appointment and king's gift, each handing the uid to
 * another manager or dialog.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// A player's profile: portrait, name, alliance, kingdom, power, kills, motto and equipment,
/// loaded with Player:loadUserBasicInfo; for other players it offers mail, adding or removing the
/// contact, and block.
/// </summary>
public class PlayerProfileDlgDetail : Dialog
{
    /// <summary>
    /// The new modifier hides the inherited Parameter, so callers of this dialog pass a uid.
    /// </summary>
    public new class Parameter : DialogParameter
    {
        public long uid;
    }

    public UITexture portrait;
    public UILabel nameLabel;
    public PlayerProfileDetailTableElement infoTable;
    public PlayerProfileDetailEquipmentPanel equipmentPanel;
    public GameObject otherPlayerButtons;

    private long _uid;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        _uid = param != null ? param.uid : PlayerData.inst.uid;
        // The other-player buttons appear only on someone else's profile.
        Utils.SetActive(otherPlayerButtons, _uid != PlayerData.inst.uid);
        // The first draw uses cached data, so the screen is not empty while the request is
        // pending.
        UpdateUI();
        MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo").SendRequest(Utils.Hash("target_uid", _uid), (ret, data) =>
        {
            // this != null is Unity's check for a destroyed object, so a reply that arrives after
            // the dialog is gone draws nothing.
            if (ret && this != null)
                UpdateUI();
        }, true);
    }

    void UpdateUI()
    {
        UserData user = DBManager.inst.DB_User.Get(_uid);
        // Without cached user data nothing is drawn, and the previous content stays.
        if (user == null)
            return;
        if (nameLabel != null)
            nameLabel.text = user.userName;
        if (portrait != null)
            CustomIconLoader.Instance.requestCustomIcon(portrait, user.PortraitPath, user.Icon);
        // No alliance, either id 0 or not cached, shows "--".
        AllianceData alliance = user.allianceId > 0 ? DBManager.inst.DB_Alliance.Get(user.allianceId) : null;
        if (infoTable != null)
        {
            infoTable.UpdateUI(Utils.XLAT("player_profile_uppercase_info"), new List<NameValuePair>
            {
                new NameValuePair("player_profile_alliance", alliance != null ? alliance.allianceFullName : "--"),
                new NameValuePair("player_profile_kingdom", user.world_id.ToString()),
                new NameValuePair("player_profile_power", Utils.FormatThousands(user.power.ToString())),
                new NameValuePair("player_profile_kills", Utils.FormatThousands(user.troopsKilled.ToString())),
                new NameValuePair("player_profile_motto", user.signature),
            });
        }
        if (equipmentPanel != null)
            equipmentPanel.SetData(user);
    }

    public void OnMailClicked()
    {
        UserData user = DBManager.inst.DB_User.Get(_uid);
        if (user != null)
            PlayerData.inst.mail.ComposeMail(new List<string> { user.userName });
    }

    public void OnAddContactClicked()
    {
        ContactManager.AddContact(_uid, null);
    }

    public void OnRemoveContactClicked()
    {
        ContactManager.RemoveContact(_uid, null);
    }

    public void OnBlockClicked()
    {
        ContactManager.BlockUser(_uid, null);
    }

    /// <summary>
    /// The kingdom's titles, to give this player one (the king's).
    /// </summary>
    public void OnAppointTitleClicked()
    {
        // The title dialog opens for the local player's kingdom, with this uid as the one to
        // nominate.
        UIManager.inst.OpenDlg("Wonder/KingdomTitleDlg", new KingdomTitleDlg.Parameter
        {
            kingdomId = PlayerData.inst.userData.world_id,
            needNominateUserId = _uid
        }, true, true, true);
    }

    /// <summary>
    /// The king's gift packages, to send this player one (the king's).
    /// </summary>
    public void OnSendKingsGiftClicked()
    {
        UIManager.inst.OpenDlg("Wonder/WonderGiftDlg", new WonderGiftDlg.Parameter { receiverId = _uid }, true, true, true);
    }

    public void OnBackClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}

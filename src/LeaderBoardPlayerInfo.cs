/*
 * Popup with the details of one leaderboard entry, filled in OnOpen from the RankData in its
 * parameter. The name is the plain or kingdom-qualified form, the power comes from the entry, and
 * the icon and alliance symbol are shown too. The block button's label depends on whether the
 * entry's numeric uid is in the contacts block list. Blocking and unblocking go through
 * ContactManager and swap the label on success. Look-up and email open another dialog and then
 * close this popup.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class LeaderBoardPlayerInfo : Popup
{
    private const string CROWN_PATH = "Texture/LeaderboardIcons/ranking_icon_{0}";
    private const string PLAYER_ICON_PATH = "Texture/MyInfo/player_icon_{0}_0";
    private const string ALLIANCE_ICON_PATH = "Texture/LeaderboardIcons/leaderboard_icons_54";
    
    public class LeaderBoardPlayerInfoParameter : Popup.PopupParameter
    {
        public long playerID;
        public RankData data;
        public bool showKingdom; 
    }


    public UILabel title;
    public UITexture crown;
    public UITexture playerIcon;
    public UITexture allianceIcon;
    public UILabel allianceName;
    public UILabel playerName;
    public UILabel playerPower;
    public UIButton blockBtn;
    public UIButton lookupBtn;
    public UIButton emailBtn;
    public UILabel blockLabel;
    public AllianceSymbol symbol;

    long id;
    
    private bool _showKingdom = false;
    private RankData _data;

    void Clear()
    {
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        Clear();
        base.OnOpen(orgParam);
        LeaderBoardPlayerInfoParameter param = orgParam as LeaderBoardPlayerInfoParameter;
        
        // A parameter of another type makes param null and this line throws, and data must be
        // non-null for the lines below.
        id = param.playerID;
        _data = param.data;
        _showKingdom = param.showKingdom;

        // With no alliance name the label is cleared, so a reused popup does not keep the previous
        // entry's alliance.
        if (_data.AllianceName != null)
        {
            allianceName.text = _data.AllianceName;
        }
        else
        {
            allianceName.text = string.Empty;
        }

        // When showKingdom is set, the kingdom-qualified FullName is shown instead of Name.
        if (!_showKingdom)
        {
            playerName.text = _data.Name;
        }
        else
        {
            playerName.text = _data.FullName;
        }

        // Score is the default power; player entries replace it with their Power field and supply
        // a custom icon URL.
        long power = _data.Score;
        long uid = 0;
        // uid starts at 0 and goes by ref so UpdateData can fill it from the entry's string UID.
        // Each button handler repeats this because only _data is kept.
        DB.DatabaseTools.UpdateData(_data.UID, ref uid);
        string iconUrl = string.Empty;
        long loadTitleId = 0;

        if (_data is PlayerRankData)
        {
            PlayerRankData playerRankData = _data as PlayerRankData;
            iconUrl = playerRankData.CustomIconUrl;
            power = playerRankData.Power;
            loadTitleId = playerRankData.LordTitleId;

        }

        playerPower.text = power.ToString();
        CustomIconLoader.Instance.requestCustomIcon(playerIcon, _data.Image, iconUrl, false);

        if (!DB.DBManager.inst.DB_Contacts.blocking.Contains(uid))
        {
            blockLabel.text = I2.Loc.ScriptLocalization.Get("lord_details_uppercase_block_button", true);
        }
        else
        {
            blockLabel.text = I2.Loc.ScriptLocalization.Get("lord_details_uppercase_unblock_button", true);
        }

        NGUITools.SetActive(blockBtn.gameObject, false);




        // The alliance symbol is hidden first and shown again only when the entry has a tag.
        NGUITools.SetActive(symbol.gameObject, false);

        if (!string.IsNullOrEmpty(_data.Tag))
        {
            NGUITools.SetActive(symbol.gameObject, true);
            symbol.SetSymbols(_data.Symbol);
        }
    }

    /// <summary>
    /// Block or unblock is chosen from the current block list, not from the label text.
    /// </summary>
    public void OnBlockBtnClicked()
    {
        long uid = 0;
        DB.DatabaseTools.UpdateData(_data.UID, ref uid);
         
        if (!DB.DBManager.inst.DB_Contacts.blocking.Contains(uid))
        {
            ContactManager.BlockUser(uid, BlockCallBack);
        }
        else
        {
            ContactManager.UnblockUser(uid, UnBlockCallBack);

        }
    }

    private void BlockCallBack(bool success, object result)
    {
        // Only a successful block changes the label to "unblock"; a failure leaves it as it was.
        if (success)
        {
            blockLabel.text = I2.Loc.ScriptLocalization.Get("lord_details_uppercase_unblock_button", true);
        }

    }


    private void UnBlockCallBack(bool success, object result)
    {
        // Only a successful unblock changes the label back to "block".
        if (success)
        {
            blockLabel.text = I2.Loc.ScriptLocalization.Get("lord_details_uppercase_block_button", true);
        }
    }

    public void OnLookUpBtnClicked()
    {
        long uid = 0;
        DB.DatabaseTools.UpdateData(_data.UID, ref uid);
        
        // The profile dialog opens for the numeric uid, and this popup then closes itself.
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter()
        {
            uid = uid
        }, true, true, true);
        OnCloseBtnClicked();
    }

    public void OnEmailBtnClicked()
    {
        List<string> names = new List<string>();
        // The mail is addressed to the entry's OrginName.
        names.Add(_data.OrginName);

        UIManager.inst.OpenDlg("Mail/MailComposeDlg", 
            new MailComposeDlg.Parameter()
            {
                recipents = names,
            }, true, true, true);
        OnCloseBtnClicked();
    }

    public void OnCloseBtnClicked()
    {
        Clear();
        UIManager.inst.ClosePopup(ID, null);
    }
}

/*
 * Displays a mail that recommends an alliance. OnShow keeps the mail's "data" table, and UpdateUI
 * decodes its "alliance_data" into _itemData to fill the name, language, member count, reward text
 * and symbol. The join button starts enabled only when the player has no alliance. Pressing it
 * first requests the alliance's details and, only if that succeeds, sends the join and shows a
 * toast. An alliance data subscription, added in OnShow and removed in OnHide, disables the button
 * when the player's own alliance data changes and then redraws.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class AllianceRecommendMailPopup : BaseReportPopup
{
    public UILabel allianceName;
    public UILabel allianceLanguage;
    public UILabel allianceMembers;

    public UILabel mailContent;

    public AllianceSymbol allianceSymbol;
    public UIButton allianceJoinButton;

    private AllianceSearchItemData _itemData = new AllianceSearchItemData();

    private Hashtable _paramData;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        var param = orgParam as Parameter;
        // If orgParam is not a Parameter, _paramData keeps its previous value, which is null on a
        // first show, and UpdateUI then returns without filling anything.
        if (param != null && param.hashtable != null)
        {
            _paramData = param.hashtable["data"] as Hashtable;
        }

        AddEventHandler();
        CheckJoinButtonStatus();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }


    public void OnJoinBtnPressed()
    {
        var reqHashtable = new Hashtable();
        reqHashtable.Add("alliance_id", _itemData.allianceID);

        MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(reqHashtable, (bool ret, object data) =>
        {
            if (ret)
            {
                SendJoinRequest();
            }
        }, true);
    }

    void SendJoinRequest()
    {
        AllianceManager.Instance.JoinAlliance(_itemData.allianceID, (bool ret, object data) =>
        {
            if (ret)
            {
                // After a successful join, the player's alliance id refers to the joined alliance,
                // and its name fills the "Alliance_Name" slot of the toast.
                var allianceData = DB.DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
                Dictionary<string, string> replaceReg = new Dictionary<string, string>();
                replaceReg.Add("Alliance_Name", allianceData.allianceName);
                ToastData td = ConfigManager.inst.DB_Toast.GetData("toast_alliance_join");
                ToastArgs ta = new ToastArgs(td, replaceReg);
                ToastManager.Instance.AddToast("BASIC_TOAST", ta);
            }
        });
    }

    private void UpdateUI()
    {
        if(_paramData == null || _paramData["alliance_data"] == null || _itemData == null)
        {
            return;
        }
        _itemData.Decode(_paramData["alliance_data"]);

        // For example, tag "ABC" and name "Knights" give "[ABC]Knights".
        allianceName.text = string.Format("[{0}]{1}", _itemData.tag, _itemData.name);

        var para_table = new Dictionary<string, string>();
        para_table.Add("0", Language.Instance.GetLanguageName(_itemData.language));
        allianceLanguage.text = I2.Loc.ScriptLocalization.GetWithPara("id_language_lang", para_table, true);
        allianceMembers.text = string.Format("{0} ", Utils.XLAT("alliance_members")) + string.Format("{0}/{1}", _itemData.memberCount, _itemData.memberLimit);

        GameConfigInfo g = ConfigManager.inst.DB_GameConfig.GetData("join_alliance_reward_gold");
        if(g != null)
        {
            // The dictionary used for the language text is cleared and reused here. When the
            // reward config entry is missing, the mail text stays as it was.
            para_table.Clear();
            para_table.Add("0", g.ValueString);
            mailContent.text = I2.Loc.ScriptLocalization.GetWithPara("mail_subject_recommend_alliance", para_table, true);
        }

        allianceSymbol.SetSymbols(_itemData.symbolCode);
    }

    void OnAllianceDateUpdate(long allianceId)
    {
        if(allianceId == PlayerData.inst.allianceId)
        {
            allianceJoinButton.isEnabled = false;
        }

        UpdateUI();

    }

    void CheckJoinButtonStatus()
    {
        // An id of 0 or below means the player has no alliance.
        allianceJoinButton.isEnabled = PlayerData.inst.allianceId <= 0;
    }

    void AddEventHandler()
    {
        DB.DBManager.inst.DB_Alliance.onDataUpdate += OnAllianceDateUpdate;
    }

    void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_Alliance.onDataUpdate -= OnAllianceDateUpdate;
    }
}

/*
 * Shows one tower mine battle report mail and offers a jump to revenge. SetData keeps the mail's
 * "data" table, and UpdateUI fills in the coin gain, the loss text and the mine location from it.
 * The goto button chains two requests: a user-info refresh, then, if the player is in the kingdom,
 * a battle-log fetch. It enters the tower only if the opponent named in the report is still on the
 * revenge list.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinTowerWarReportItem : MonoBehaviour {
    [SerializeField] private UITexture _textureItem;
    [SerializeField] private UILabel _labelItemName;
    [SerializeField] private UILabel _labelItemDescription;
    [SerializeField] private UILabel _labelFightArea;

    /// <summary>
    /// The "data" sub-table of the mail; a mail without a "data" key leaves the earlier value in
    /// place.
    /// </summary>
    private Hashtable _mailData;

    public void SetData(Hashtable mailData)
    {
        if (mailData != null && mailData.ContainsKey("data"))
        {
            _mailData = mailData["data"] as Hashtable;
        }
        // UpdateUI returns early when there is no data, leaving the labels unchanged.
        UpdateUI();
    }

    public void OnGotoButtonClick()
    {
        if (_mailData != null)
        {
            long index = 0;
            long level = 0;
            long version = 0;
            DB.DatabaseTools.UpdateData(_mailData, "mine_level", ref level);
            // This mine index is what RequestEnter receives if the revenge check passes.
            DB.DatabaseTools.UpdateData(_mailData, "mine_index", ref index);
            DB.DatabaseTools.UpdateData(_mailData, "version", ref version);
            MerlinTowerPayload.Instance.SendGetUserInfoRequest((result, data) => {
                // Either a failed request or a player outside the kingdom leads to the
                // out-of-mines toast.
                if (result && MerlinTowerPayload.Instance.UserData.IsInKingdom)
                {
                    //秘境界限判断并且发送榜单请求
                    MerlinTowerPayload.Instance.OnFetchBattleLogs(() =>
                    {
                        //获取榜单上的玩家，判断该榜单是否存在
                        var _dataList =  MerlinTowerPayload.Instance.RevengesData;
                        var attacker = _mailData["attacker"] as Hashtable;
                        var def = _mailData["defender"] as Hashtable;
                        long attackerId = 0;
                        DB.DatabaseTools.UpdateData(attacker, "uid", ref attackerId);
                        //判断是否是自己的record
                        if (attackerId == PlayerData.inst.uid)
                        {
                            // The opponent is the attacker unless the local player attacked, in
                            // which case the defender's uid is used; the reset to 0 keeps the
                            // player's own uid out of that lookup.
                            attackerId = 0;
                            DB.DatabaseTools.UpdateData(def, "uid", ref attackerId);
                        }

                        MerlinTowerWarLogRevengeData foundLog = null;
                        // Linear search of the revenge entries by uid; the first match wins.
                        for (int i = 0; i < _dataList.Count; i++)
                        {
                            if (_dataList[i].uid == attackerId)
                            {
                                foundLog = _dataList[i];
                                break;
                            }
                        }
                        
                        // An opponent missing from the revenge list gets a toast; otherwise the
                        // tower is entered at the report's mine index.
                        if (foundLog == null)
                        {
                            UIManager.inst.toast.Show(Utils.XLAT("toast_cannot_revenge_off_list"));
                        }
                        else
                            MerlinTowerFacade.RequestEnter(true, index);
                    });
                }
                else
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_cannot_revenge_out_mines"));
                }
            });
        }
    }

    private void UpdateUI()
    {
        if (_mailData == null)
            return;
         //Title
        ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem ("item_magic_tower_coin_1");
        // Name, icon and gain all depend on this fixed coin item; if the config has no such item,
        // all three are skipped.
        if (itemStaticInfo != null)
        {
            _labelItemName.text = itemStaticInfo.LocName;
            BuilderFactory.Instance.HandyBuild (_textureItem, itemStaticInfo.ImagePath, null, true, true, string.Empty);

            if (_mailData.ContainsKey("crystal_number") && _mailData["crystal_number"] != null)
            {
                long result = 0;
                long.TryParse(_mailData["crystal_number"].ToString(), out result);
                // Example: crystal_number 15 shows the coin name followed by "+15" inside an NGUI
                // color tag; a non-numeric value shows "+0".
                _labelItemName.text = string.Format("{0} [4EE934]+{1}[-]", itemStaticInfo.LocName, result.ToString());
            }


        }

        if (_mailData.ContainsKey("loss") && _mailData["loss"] != null)
        {
            long result = 0;
            // A value that is not a number parses to 0, so the text reports a loss of 0.
            long.TryParse(_mailData["loss"].ToString(), out result);
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", result.ToString());
            _labelItemDescription.text = ScriptLocalization.GetWithPara("mail_subject_tower_mine_seized_succes", para, true);
        }

        int level = 0;
        int index = 0;
        if (_mailData.ContainsKey("mine_level") && _mailData["mine_level"] != null)
        {
            int.TryParse(_mailData["mine_level"].ToString(), out level);
        }

        if (_mailData.ContainsKey("mine_index") && _mailData["mine_index"] != null)
        {
            int.TryParse(_mailData["mine_index"].ToString(), out index);
        }
        Dictionary<string, string> para2 = new Dictionary<string, string>();
        para2.Add("0", level.ToString());
        para2.Add("1", index.ToString());
        // Each placeholder falls back to 0 when its key is missing or not an integer; for example,
        // level 3 and index 7 fill "0" with 3 and "1" with 7.
        _labelFightArea.text = ScriptLocalization.GetWithPara("tower_mine_seized_info_subtitle", para2, true);


    }
}

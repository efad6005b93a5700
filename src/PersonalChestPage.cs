using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The personal chest tab: the player's own chests ("TreasuryVault:getUserTreasureChestInfo"); a tap
/// on one not sent yet shares it with the alliance ("TreasuryVault:sendUserTreasury").
/// </summary>
public class PersonalChestPage : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIGrid grid;

    /// <summary>
    /// Row template: the chest, and whether it was sent; a tap sends it.
    /// </summary>
    public UILabel rowTemplate;
    public UILabel emptyTip;

    private readonly Dictionary<GameObject, long> _rows = new Dictionary<GameObject, long>();

    public void NotifyUpdate()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:getUserTreasureChestInfo").SendRequest(
            Utils.Hash("uid", PlayerData.inst.uid), OnListLoaded, false);
    }

    /// <summary>
    /// The reply lists the player's chests ({"chest_id", "config_id", "sent"}); each is read into the
    /// user_treasure_chest table's row form, so the table's own rows are shown when they are newer.
    /// </summary>
    private void OnListLoaded(bool ret, object data)
    {
        if (this == null)
        {
            return;
        }
        ClearRows();
        List<UserTreasureChestData> chests = new List<UserTreasureChestData>();
        ArrayList list = AllianceChestPage.ChestList(data);
        for (int i = 0; list != null && i < list.Count; i++)
        {
            long chestId = UserTreasureChestData.GetKey(list[i]);
            UserTreasureChestData chest = DBManager.inst.DB_UserTreasureChest.Get(chestId);
            if (chest == null)
            {
                chest = new UserTreasureChestData();
                chest.Decode(list[i], 0);
            }
            if (chest.ChestId != 0 && (chest.Uid == 0 || chest.Uid == PlayerData.inst.uid))
            {
                chests.Add(chest);
            }
        }
        // Chests still to send come first.
        chests.Sort((a, b) => a.Sent == b.Sent ? a.ChestId.CompareTo(b.ChestId) : (a.Sent ? 1 : -1));
        foreach (UserTreasureChestData chest in chests)
        {
            string text = ScriptLocalization.Get("alliance_chest_name", true) + " " + chest.ConfigId;
            if (chest.Sent)
            {
                text = "[888888]" + text + "  " + ScriptLocalization.Get("id_sent", true) + "[-]";
            }
            GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
            row.SetActive(true);
            row.GetComponent<UILabel>().text = text;
            _rows.Add(row, chest.Sent ? 0 : chest.ChestId);
            if (!chest.Sent)
            {
                UIEventListener.Get(row).onClick = OnRowClick;
            }
        }
        if (emptyTip != null)
        {
            emptyTip.gameObject.SetActive(_rows.Count == 0);
        }
        grid.Reposition();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    private void OnRowClick(GameObject row)
    {
        long chestId;
        if (!_rows.TryGetValue(row, out chestId) || chestId == 0)
        {
            return;
        }
        MessageHub.inst.GetPortByAction("TreasuryVault:sendUserTreasury").SendRequest(
            Utils.Hash("chest_id", chestId, "alliance_id", PlayerData.inst.allianceId), null, true);
    }

    private void ClearRows()
    {
        rowTemplate.gameObject.SetActive(false);
        foreach (GameObject row in _rows.Keys)
        {
            if (row != null)
            {
                row.transform.parent = null;
                Destroy(row);
            }
        }
        _rows.Clear();
    }
}

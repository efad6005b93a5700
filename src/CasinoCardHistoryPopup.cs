using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The cards of a fortune teller chest and which of them were turned ("Casino/CardHistoryPopup",
/// whose prefab class is CardHistoryPopup): the player's own chest, or one shared in chat
/// (isFromShare). Every card of the chest config is listed in order; turned cards (the
/// "opened" entries with their 1-based "config_index") are marked.
/// </summary>
public class CasinoCardHistoryPopup : Popup
{
    public class Parameter : PopupParameter
    {
        /// <summary>The chest's owner.</summary>
        public long uid;
        public long chestId;
        /// <summary>The turned cells: {"open_index", "config_index"}, both 1-based.</summary>
        public ArrayList openedCellList;
        public bool isFromShare;
    }

    public UILabel ownerLabel;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Card row template: the card's reward, marked when it was turned.</summary>
    public UILabel rowTemplate;

    private Parameter _param;
    private readonly List<GameObject> _rows = new List<GameObject>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter ?? new Parameter();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        rowTemplate.gameObject.SetActive(false);
        ClearRows();
        UserData owner = DBManager.inst.DB_User.Get(_param.uid);
        ownerLabel.text = owner != null ? owner.userName : string.Empty;

        CasinoChestInfo chest = ConfigManager.inst.DB_CasinoChest.GetItem(_param.chestId);
        if (chest == null)
            return;
        HashSet<int> turned = new HashSet<int>();
        if (_param.openedCellList != null)
        {
            foreach (object entry in _param.openedCellList)
            {
                long configIndex = -1;
                DatabaseTools.UpdateData(entry as Hashtable, "config_index", ref configIndex);
                if (configIndex > 0)
                    turned.Add((int)configIndex - 1);
            }
        }
        Dictionary<int, CasinoChestInfo.RewardItemInfo> rewards = chest.GetRewardItemInfo();
        List<int> indexes = new List<int>(rewards.Keys);
        indexes.Sort();
        foreach (int index in indexes)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
            go.SetActive(true);
            UILabel label = go.GetComponent<UILabel>();
            label.text = RewardName(rewards[index]);
            label.color = turned.Contains(index) ? Color.green : Color.gray;
            _rows.Add(go);
        }
        grid.Reposition();
        scrollView.ResetPosition();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// An item card shows the item's name; the other cards (the multipliers) their type.
    /// </summary>
    private static string RewardName(CasinoChestInfo.RewardItemInfo reward)
    {
        if (reward == null)
            return string.Empty;
        if (reward.type == "item")
        {
            long itemId = 0;
            DatabaseTools.UpdateData(reward.reward, ref itemId);
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
            return item != null ? item.LocName : string.Empty;
        }
        return reward.type;
    }

    private void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            _rows[i].SetActive(false);
            Object.Destroy(_rows[i]);
        }
        _rows.Clear();
    }
}

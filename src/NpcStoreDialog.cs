using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// The trading post's NPC store ("NpcStoreDialog", its circle's market button): the goods the
/// server keeps for the player ("user_npc_store", one row a slot: its npc_store.json goods, price
/// and whether it is bought), loaded with npcstore:loadGoods on opening. A tap on a row buys its
/// goods (npcstore:buyGoods); the refresh button brings other goods (npcstore:refreshGoods) for the
/// price of that refresh of the day (npc_store_refresh_price.json), after a confirmation when it costs gold.
/// </summary>
public class NpcStoreDialog : Dialog
{
    public UIGrid goodsGrid;
    /// <summary>Row template: "goods x count  price cost type" (sold out once bought); a tap buys it.</summary>
    public UILabel goodsTemplate;
    public UILabel refreshCost;

    private readonly Dictionary<GameObject, long> _rows = new Dictionary<GameObject, long>();
    private int _refreshTimes;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        goodsTemplate.gameObject.SetActive(false);
        MessageHub.inst.GetPortByAction("npcstore:loadGoods").SendRequest(null, OnGoods);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearRows();
    }

    /// <summary>The stock's rows are in DBManager already; the reply tells the refreshes bought today.</summary>
    private void OnGoods(bool success, object result)
    {
        Hashtable data = result as Hashtable;
        if (success && data != null)
        {
            DatabaseTools.UpdateData(data, "refresh_times", ref _refreshTimes);
        }
        ShowGoods();
    }

    private void ShowGoods()
    {
        if (this == null)
            return;
        ClearRows();
        for (long slot = 1; DBManager.inst.DB_Local_NpcStore.Get(slot) != null; slot++)
        {
            NpcStoreData goods = DBManager.inst.DB_Local_NpcStore.Get(slot);
            NpcStoreInfo info = ConfigManager.inst.DB_NpcStore.GetData(goods.ItemId);
            ItemStaticInfo item = info == null ? null : ConfigManager.inst.DB_Items.GetItem(info.itemId);
            string name = item != null ? item.LocName : goods.ItemId.ToString();
            string price = goods.Bought ? Utils.XLAT("id_sold_out") : string.Format("{0} {1}", goods.Price, info != null ? info.costType : string.Empty);
            GameObject go = NGUITools.AddChild(goodsGrid.gameObject, goodsTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = string.Format("{0} x{1}  {2}", name, info != null ? info.itemValue : 0, price);
            UIEventListener.Get(go).onClick = OnGoodsClick;
            _rows.Add(go, slot);
        }
        goodsGrid.Reposition();
        refreshCost.text = ConfigManager.inst.DB_NpcStoreRefreshPrice.GetPrice(_refreshTimes).ToString();
    }

    private void OnGoodsClick(GameObject go)
    {
        long slot;
        if (!_rows.TryGetValue(go, out slot) || DBManager.inst.DB_Local_NpcStore.Get(slot).Bought)
            return;
        MessageHub.inst.GetPortByAction("npcstore:buyGoods").SendRequest(Utils.Hash("slot_id", slot), (success, result) =>
        {
            ShowGoods();
            if (success)
            {
                AudioManager.Instance.PlaySound("sfx_city_trading_post_buy", false);
            }
        });
    }

    public void OnRefreshClick()
    {
        int price = ConfigManager.inst.DB_NpcStoreRefreshPrice.GetPrice(_refreshTimes);
        if (price <= 0)
        {
            Refresh();
            return;
        }
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("num", price.ToString());
        UIManager.inst.OpenPopup("GoldConsumePopup", new GoldConsumePopup.Parameter()
        {
            confirmButtonClickEvent = Refresh,
            description = ScriptLocalization.GetWithPara("confirm_gold_spend_trading_post_refresh_desc", para, true),
            goldNum = price,
        });
    }

    private void Refresh()
    {
        MessageHub.inst.GetPortByAction("npcstore:refreshGoods").SendRequest(null, (success, result) =>
        {
            OnGoods(success, result);
            AudioManager.Instance.PlaySound("sfx_city_trading_post_refresh", false);
        });
    }

    private void ClearRows()
    {
        foreach (GameObject go in _rows.Keys)
        {
            go.transform.parent = null;
            Destroy(go);
        }
        _rows.Clear();
    }
}

/*
 * Recalls one march using the recall shop item, either by spending an owned item or by buying and
 * using one in a single request. OnShow must run first: it stores the march id and the caller's
 * recall handler, then shows the owned count, the price and the matching button. Both button
 * handlers send the march id in a Hashtable and close the dialog at once. They rely on UseCallBack
 * to call the stored handler once the item request reports success.
 */
using UnityEngine;
using System;
using System.Collections;
using I2.Loc;
using UI;

public class MarchCallbackDlg : UI.Dialog
{
    const string RECALL_SHOPITEM_ID = "shopitem_marchrecall";
    protected struct Data
    {
        public long marchId;
    }

    public class Parameter : UI.Dialog.DialogParameter
    {
        public long marchId;
        public Action<long> recallHandler;
    }

	private Action<long> Handler;
    [System.Serializable]
    public class Panel
    {
        public UILabel itemCount;
        public Color zeroCountColor;
        public Color normalCountColor;
        public UILabel itemPrice;
        public UIButton BT_use;
        public UIButton BT_buy;
        public UIButton BT_close;        
		public UILabel onMarchRecallTip;
    }
    [SerializeField]
    private Panel panel;

    private Data data = new Data();

    /// <summary>
    /// Write-only setter that keeps the count label, its colour and the button choice in step: with
    /// 0 items only the buy button shows, with any other count only the use button shows.
    /// </summary>
    private long _itemCount
    {
        set
        {
            panel.itemCount.text = value.ToString();
            panel.itemCount.color = value == 0 ? panel.zeroCountColor : panel.normalCountColor;
            panel.BT_buy.gameObject.SetActive(value == 0);
            panel.BT_use.gameObject.SetActive(value != 0);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter parameter = orgParam as Parameter;
        // A parameter of any other type leaves the stored march id, handler and labels as they
        // were.
        if (parameter == null) {
            return;
        }

        data.marchId = parameter.marchId;
		Handler = parameter.recallHandler;

        _itemCount = ItemBag.Instance.GetItemCountByShopID(RECALL_SHOPITEM_ID);
        Utils.SetPriceToLabel(panel.itemPrice, ItemBag.Instance.GetShopItemPrice(RECALL_SHOPITEM_ID));
        // The tip shows only when no recall item is owned, the same case in which the buy button
        // is shown.
        if (ItemBag.Instance.GetItemCountByShopID(RECALL_SHOPITEM_ID) > 0) {
            panel.onMarchRecallTip.gameObject.SetActive (false);
		} else {
			panel.onMarchRecallTip.gameObject.SetActive (true);            
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnUserButtonClick()
    {
        Hashtable ht = new Hashtable();
        ht.Add("march_id", data.marchId);
        ItemBag.Instance.UseItemByShopItemID(RECALL_SHOPITEM_ID, ht,UseCallBack);
		UIManager.inst.CloseDlg(null);
    }

	/// <summary>
	/// Runs when the item request returns. On success the handler gets the march id once and is
	/// then cleared, so a second callback cannot fire it again.
	/// </summary>
	void UseCallBack(bool success, object result){
		if (success) {
			if (Handler != null) {
				Handler (data.marchId);
				Handler = null;
			}
		}
    }
    public void OnBuyButtonClick()
    {
        int perice = ItemBag.Instance.GetShopItemPrice(RECALL_SHOPITEM_ID);
        // The price is checked against the host player's currency before anything is sent. When it
        // is short, the not-enough-gold tip shows and the dialog closes without a request.
        if (perice > PlayerData.inst.hostPlayer.Currency) {
            OperationTrace.TraceClickGetMoreButton(gameObject.name);
            Utils.ShowNotEnoughGoldTip();
			UIManager.inst.CloseDlg(null);
            return;
        }
        Hashtable ht = new Hashtable();
        ht.Add("march_id", data.marchId);
        ItemBag.Instance.BuyAndUseShopItem(RECALL_SHOPITEM_ID, ht,UseCallBack);
		UIManager.inst.CloseDlg(null);
    }

    public void OnCloseButtonClick()
    {
		UIManager.inst.CloseDlg(null);
    }
}

/*
 * Lets the player combine ingredient items into a result item, using the compose recipe picked by
 * the parameter id. OnShow stores the id, gets the "Item:compose" server port, hooks the slider's
 * change event and calls Init. Init works out how many batches the bag can pay for and builds one
 * icon per ingredient. The slider (spb) chooses the batch count, OnProcessBarChange keeps the
 * labels and button in step with it, and OnComposeBtnPressed sends that count. When nothing can be
 * composed and the result item allows buying, the same button opens the store instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UI;

public class ItemComposePopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public long itemcomposeid;
    }

    private long composeid;
    private ItemComposeInfo composeInfo;
    private HubPort mItemCompose;
    /// <summary>
    /// Comes from the result item's gotoBuy flag. Together with maxcancompose == 0 it switches the
    /// button into "get more" mode in Init, OnComposeBtnPressed and OnProcessBarChange.
    /// </summary>
    private bool gotoBuy; 
    private int selectedNum = 0;
    /// <summary>
    /// Largest batch count the bag can pay for, computed once in Init. It sets the slider's upper
    /// bound and decides whether the not-enough tip shows.
    /// </summary>
    private long maxcancompose = 0;

    public Icon tarItem;
    public UILabel tarNum;
    public StandardProgressBar spb;
    public GameObject itemsmore;
    public GameObject itemsless;
    public UIScrollView scrollview;
    public UIGrid scrollroot;
    public UIGrid notscrollroot;
    public Icon itemtemplate;
    public UIButton useBtn;
    public UILabel notEnoughTips;
    public UILabel buttonLabel;

    static System.Action<bool, object> dap = null;


    public ItemComposePopup()
    {
    }

    private void Init()
    {
        composeInfo = ConfigManager.inst.DB_ItemCompose.GetItemComposeInfo(composeid);

        ItemStaticInfo composeItem = ConfigManager.inst.DB_Items.GetItem(composeInfo.compose_result_item_id);
        gotoBuy = composeItem.gotoBuy > 0;
        tarItem.SetData(composeItem.ImagePath, new string[]{ composeItem.LocName, composeItem.LocDescription});
        maxcancompose = GetMaxCanCompose();
        // Shows total output, which is batches times per-batch yield: 4 batches of a recipe
        // yielding 5 shows 20.
        tarNum.text = (maxcancompose * composeInfo.compose_result_item_value).ToString();

        ArrangeItems();
        spb.Init(0, maxcancompose);

        // Only the get-more case turns the button on here; otherwise OnProcessBarChange sets its
        // enabled state as the slider moves.
        if (maxcancompose == 0 && gotoBuy)
        {
            useBtn.isEnabled = true;
            buttonLabel.text = Utils.XLAT("id_uppercase_get_more");
        }
        else
        {
            buttonLabel.text = Utils.XLAT("event_synthesize_button");
        }

        notEnoughTips.gameObject.SetActive(maxcancompose == 0);
    }

    private void ArrangeItems()
    {
        // More than three ingredients go into the scrollable grid, which needs Reposition and
        // ResetPosition after the children are added. Three or fewer use the fixed grid.
        if (composeInfo.ComposeItems.Count > 3)
        {
            itemsmore.SetActive(true);
            itemsless.SetActive(false);

            GenerateItems(scrollroot.transform);

            scrollroot.Reposition();
            scrollview.ResetPosition();
        }
        else
        {
            itemsmore.SetActive(false);
            itemsless.SetActive(true);

            GenerateItems(notscrollroot.transform);
        }

        itemtemplate.gameObject.SetActive(false);
    }

    private void GenerateItems(Transform parent)
    {
        foreach (KeyValuePair<long, int> item in composeInfo.ComposeItems)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.Key);
            long count = ItemBag.Instance.GetItemCount(item.Key);

            // The label reads "have/need", e.g. "2/5". When the player has too few, it is wrapped
            // as "[ff0000]2/5[-]", NGUI colour markup that draws it red.
            StringBuilder sb = new StringBuilder(count + "/" + item.Value);
            if (count < item.Value)
            {
                sb.Insert(0, "[ff0000]");
                sb.Append("[-]");
            }

            GameObject go = GameObject.Instantiate(itemtemplate.gameObject);
            go.transform.parent = parent;
            go.transform.localScale = Vector3.one;
            Icon itemIcon = go.GetComponent<Icon>();
            itemIcon.SetData(info.ImagePath, new string[] { sb.ToString() });
        }
    }

    private long GetMaxCanCompose()
    {
        // The result is the minimum over all ingredients of have / need, using integer division.
        // Needing 3 A and 2 B while holding 10 A and 5 B gives min(3, 2) = 2. A recipe with no
        // ingredients returns long.MaxValue.
        long max = long.MaxValue;
        foreach (KeyValuePair<long, int> item in composeInfo.ComposeItems)
        {
            long have = ItemBag.Instance.GetItemCount(item.Key);
            long can = have / item.Value;
            if (can < max)
            {
                max = can;
            }
        }
        return max;
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.CloseTopPopup();
    }

    public void OnComposeBtnPressed()
    {
        if (maxcancompose == 0 && gotoBuy)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowIAPStore();
            UIManager.inst.ClosePopup(this.ID);
            return;
        }

        // Clearing first drops any entries left by an earlier press whose request failed, so the
        // animator holds only this reward.
        RewardsCollectionAnimator.Instance.Clear();
        ItemStaticInfo itemSI = ConfigManager.inst.DB_Items.GetItem(composeInfo.compose_result_item_id);
        ItemRewardInfo.Data rewardData = new ItemRewardInfo.Data();
        // The reward entry and the request amount both use the slider's current batch count. The
        // entry is queued before sending, and CollectItems plays it only after the server reports
        // success.
        rewardData.count = spb.CurrentCount;
        rewardData.icon = itemSI.ImagePath;
        RewardsCollectionAnimator.Instance.items.Add(rewardData);

        // { "compose_id":1, "amount":3 }
        Hashtable hashtable = new Hashtable();
        hashtable.Add("compose_id", composeInfo.internalId);
        hashtable.Add("amount", spb.CurrentCount);

        mItemCompose.SendRequest(hashtable, (bool ret, object obj) =>
            {
                if (!ret)
                {
                    return;
                }
                RewardsCollectionAnimator.Instance.CollectItems();
                UIManager.inst.ShowBasicToast("toast_event_synthesis_success");
                UIManager.inst.CloseTopPopup();
            }, true);
    }

    private void OnProcessBarChange(long value)
    {
        tarNum.text = (value * composeInfo.compose_result_item_value).ToString();
        // At zero the button is disabled, except in get-more mode, where pressing it opens the
        // store instead of composing.
        if (value == 0)
        {
            if (maxcancompose == 0 && gotoBuy)
            {
                useBtn.isEnabled = true;
            }
            else
            {
                useBtn.isEnabled = false;
            }
        }
        else
        {
            useBtn.isEnabled = true;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        composeid = (orgParam as Parameter).itemcomposeid;

        mItemCompose = MessageHub.inst.GetPortByAction("Item:compose");

        // This is subscribed before Init, so any change event raised by spb.Init already updates
        // the labels. OnHide removes the handler so subscriptions don't pile up across shows.
        spb.onValueChanged += OnProcessBarChange;

        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        spb.onValueChanged -= OnProcessBarChange;
        base.OnHide(orgParam);
    }
}

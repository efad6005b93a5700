/*
 * Builds the item-request page for one trade-assistance category. ShowContent destroys the
 * previous goods renders and creates one GoodsItemRender per configured item in the group. It then
 * subscribes to progress-bar and marketplace DB events and pre-selects the item already being
 * requested, if there is one. Selecting an item computes the category's remaining weight and the
 * largest quantity that fits; the progress bar then sets currentCount and the send button state.
 * Send and cancel post through MutualAidPayload, and their callbacks switch the page between the
 * requesting layout and the choosing layout; Dispose destroys the renders and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;
using UI;

public class RequestPageRender : MonoBehaviour
{
    public UILabel leftTitle;
	public UILabel rightTitle;
    public UITable table;
    public UIScrollView scrollView;
    public GameObject goodsTemplate;
    public UILabel selectDes;
    public GameObject itemDetails;
    public UIButton sendBtn;
    public UIButton cancelBtn;
    public ItemIconRenderer iconRight;
    public UILabel itemNameRight;
    public UILabel itemCountRight;
    public UILabel itemRequestCount;
    public UILabel leftDes;
    public StandardProgressBar progressBar;
    public UILabel totalCount;
    public UILabel inputLable;
	public UILabel requestState;
	public ItemIconRenderer emptyIcon;
    /// <summary>
    /// Renders owned by this page; ClearData unsubscribes from and destroys each one before the
    /// list is refilled.
    /// </summary>
    private List<GoodsItemRender> renderList = new List<GoodsItemRender>();
    private TradeAssistanceGroupInfo groupInfo;
    private List<TradeAssistanceMainInfo> mainList;

    private GoodsItemRender currentSelected;
    private MutualAidMemberData memberData;

    private long leftMaxWeight;//原有的剩余总容量
    private long maxCount;//单项的最大可请求数量
    private long currentCount; //当前可请求数量
	/// <summary>
	/// Filled from the group's pending entry only when UpdateItemDetails sees a pending request;
	/// OnRequestCallback displays whatever value it holds at that moment.
	/// </summary>
	private long requestedCount;
    private bool hasGoodsInRequesting;//本联盟是否已经有请求中的物品
    /// <summary>
    /// When true, the next UpdateItemDetails re-initialises the progress bar and zeroes
    /// currentCount; selection and DB changes set it.
    /// </summary>
    private bool firstInit;
    public void ShowContent(TradeAssistanceGroupInfo groupInfo, MutualAidMemberData memberData)
    {
		// With a null argument the page keeps its previous content and subscriptions.
		if (groupInfo == null || memberData == null)
			return;
        this.groupInfo = groupInfo;
		this.memberData = memberData;
		// The selection is cleared before ClearData destroys the renders, so no reference to a
		// destroyed render survives.
		currentSelected = null;
        ClearData();
		// Fetched after ClearData has nulled the previous list; InitGoods relies on this list
		// being set.
		mainList = ConfigManager.inst.DB_TradeAssistanceMain.GetByGroupId(groupInfo.internalId);
        InitGoods();
        UpdateUI();
        
        //刷新数据
        RemoveEventHandler();
        // Removal comes first, so calling ShowContent again for another category leaves exactly
        // one subscription per event.
        AddEventHandler();

		//是否已有请求中的物品
		hasGoodsInRequesting = IsRequestingInGroup(groupInfo.internalId);
        // A pending request in this group pre-selects its item, and UpdateItemDetails then
        // switches to the requesting layout.
        if (hasGoodsInRequesting)
        {
			// GetRequestingItem can return null if the pending item is not in this category's
			// config list; the page is then left without a selection.
			GoodsItemRender render = GetRequestingItem();
            if (null != render)
                SelectSpecifiedItem(render);
            else
                ClearContent();
        }
        else
        {
            ClearContent();
        }      
        
    }

    private void AddEventHandler()
    {
        progressBar.onValueChanged += OnProgressBarValueChanged;
        DBManager.inst.DB_MarketPlace.onDataUpdate += OnMarketDBChanged;
        DBManager.inst.DB_MarketPlace.onDataChanged += OnMarketDBChanged;
    }

    private void RemoveEventHandler()
    {
        progressBar.onValueChanged -= OnProgressBarValueChanged;
        DBManager.inst.DB_MarketPlace.onDataUpdate -= OnMarketDBChanged;
        DBManager.inst.DB_MarketPlace.onDataChanged -= OnMarketDBChanged;
    }

    /// <summary>
    /// Runs for both update and change notifications: it re-reads this member's marketplace entries
    /// and recomputes the request flags. It forces a progress-bar reset and refreshes the details
    /// panel only when an item is selected.
    /// </summary>
    private void OnMarketDBChanged(MarketPlaceDataKey dataKey)
    {
        var list = DBManager.inst.DB_MarketPlace.GetMarketPlaceDatas(memberData.memberData.uid);
        memberData.memberGoods = list;
        // The member counts as having sent a request only when the list is non-empty and
        // IsRequesting reports a pending entry.
        memberData.hasSendRequest = (list.Count>0 && MutualAidPayload.Instance.IsRequesting(list)) ? true : false;

		hasGoodsInRequesting = IsRequestingInGroup(groupInfo.internalId);
        
        firstInit = true;
        if (null != currentSelected)
		    UpdateItemDetails();
    }

    private void UpdateUI()
    {
        leftTitle.text = Utils.XLAT("marketplace_item_trade_choose_items_title");
        rightTitle.text = groupInfo.LocTitle;
    }

	/// <summary>
	/// Linear scan that stops at the first entry in the group that is still requesting; an empty
	/// list gives false.
	/// </summary>
	private bool IsRequestingInGroup(long groupId)
	{
		bool ret = false;
		List<MarketPlaceData> list = memberData.memberGoods;
		for (int i = 0;i<list.Count;++i)
		{
			if (list[i].DataKey.GroupId == groupId && list[i].IsRequesting)
			{
				ret = true;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Returns ItemNum of the first pending entry in the group, or 0 when there is none.
	/// </summary>
	private long GetRequestedItemCount(long groupId)
	{
		long ret = 0;
		List<MarketPlaceData> list = memberData.memberGoods;
		for (int i = 0;i<list.Count;++i)
		{
			if (list[i].DataKey.GroupId == groupId && list[i].IsRequesting)
			{
				ret = list[i].ItemNum;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Like IsRequestingInGroup this matches only a pending entry in the group.
	/// </summary>
	private GoodsItemRender GetRequestingItem()
    {
		GoodsItemRender render = null;
		List<MarketPlaceData> list = memberData.memberGoods;
		for (int i = 0;i<list.Count;++i)
		{
			if (list[i].DataKey.GroupId == groupInfo.internalId && list[i].IsRequesting)
			{
				render = GetByItemId(list[i].ItemId);
				break;
			}
		}
		return render;
    }

    /// <summary>
    /// Returns the first render whose configured itemId matches, or null.
    /// </summary>
    private GoodsItemRender GetByItemId(long itemId)
    {
        GoodsItemRender render = null;
        for(int i = 0; i < renderList.Count; i++)
        {
            if(renderList[i].MainInfo.itemId == itemId)
            {
                render = renderList[i];
                break;
            }
        }
        return render;
    }

    /// <summary>
    /// Choosing layout with nothing selected: the hint and empty icon are shown, and send stays
    /// visible but disabled.
    /// </summary>
    private void ClearContent()
    {
        selectDes.gameObject.SetActive(true);
        selectDes.text = Utils.XLAT("marketplace_item_trade_left_choose_description");
        itemDetails.gameObject.SetActive(false);
        requestState.gameObject.SetActive(false);
		emptyIcon.gameObject.SetActive(true);
        cancelBtn.gameObject.SetActive(false);
        sendBtn.gameObject.SetActive(true);
        sendBtn.isEnabled = false;
    }
    
    public void Dispose()
    {
        ClearData();
        RemoveEventHandler();
    }

    /// <summary>
    /// Each clone is parented under the table with a reset local transform, so UITable can lay it
    /// out. Reposition and ResetPosition run only once all clones exist.
    /// </summary>
    private void InitGoods()
    {
        for(int i=0;i<mainList.Count;++i)
        {
            GameObject go = GameObject.Instantiate(goodsTemplate);
            go.transform.parent = table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
			go.SetActive(true);
            GoodsItemRender render = go.GetComponent<GoodsItemRender>();
            // This subscription is removed in ClearData before the render is destroyed.
            render.ItemSelectEvent += OnItemSelectHandler;
            render.FeedData(mainList[i]);
            renderList.Add(render);
        }
        table.Reposition();
        scrollView.ResetPosition();
    }

    private void SelectSpecifiedItem(GoodsItemRender render)
    {
        OnItemSelectHandler(render);
    }

    /// <summary>
    /// Clicking the already-selected render returns early, so its chosen quantity and bar are not
    /// reset.
    /// </summary>
    private void OnItemSelectHandler(GoodsItemRender render)
    {
        if (null == currentSelected){
            currentSelected = render;
            currentSelected.Select = true;
        }else if(render != currentSelected){
            currentSelected.Select = false;
            currentSelected = render;
            currentSelected.Select = true;
        }else{
            return;
        }

        if (null != currentSelected)
        {
            selectDes.gameObject.SetActive(false);
            itemDetails.gameObject.SetActive(true);
            sendBtn.gameObject.SetActive(true);
            cancelBtn.gameObject.SetActive(false);
            requestState.gameObject.SetActive(false);
            progressBar.gameObject.SetActive(true);
            totalCount.gameObject.SetActive(true);
			emptyIcon.gameObject.SetActive(false);
            
            sendBtn.isEnabled = true;
            // Forces UpdateItemDetails to re-initialise the bar for the newly chosen item.
            firstInit = true;
            UpdateItemDetails();
        }
    }

    /// <summary>
    /// The localisation placeholders "0", "1" and "2" receive the category title, the remaining
    /// weight and the category capacity.
    /// </summary>
    private void RefreshLeftWeightDes(long currentLeft)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("0", groupInfo.LocTitle);
        dict.Add("1", currentLeft.ToString());
        dict.Add("2", groupInfo.requestWeight.ToString());
        leftDes.text = ScriptLocalization.GetWithPara("marketplace_item_trade_category_remaining_status", dict, true);
    }

    /// <summary>
    /// Precondition: currentSelected is non-null, since its MainInfo is read throughout.
    /// </summary>
    private void UpdateItemDetails()
    {
        //原有剩余总量
		leftMaxWeight = groupInfo.requestWeight - CalRequestedWeight();
        // The remaining weight feeds maxCount below. Example: with requestWeight 100 and 40
        // already recorded, 60 remains, and an item of weight 25 gives maxCount = floor(60 / 25) =
        // 2.
        RefreshLeftWeightDes(leftMaxWeight);


        //右上方显示额，更新、显示当前选择物品信息
        //图标、名称、可请求数量(正在请求中则显示请求数量)
        iconRight.SetData(currentSelected.MainInfo.itemId, string.Empty, false);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(currentSelected.MainInfo.itemId);
        itemNameRight.text = itemInfo.LocName;

        //单项最大数 = (剩余总量)/该物品容量;
        maxCount = Utils.FloorToLong((leftMaxWeight * 1d) / currentSelected.MainInfo.weight);

        itemCountRight.text = Utils.XLAT("marketplace_item_trade_request_quantity_status");
        //右下方显示数量进度条，总数、进度
        totalCount.text = string.Format("/{0}", maxCount);
        // The bar is reset to 0..maxCount only once per selection or DB change, so later refreshes
        // keep the quantity already chosen.
        if (firstInit)
        {
            InitProgressBar(maxCount);
            currentCount = 0;
            firstInit = false;
        }

        //如果原有物品已在请求中则显示已请求数量
        if (hasGoodsInRequesting)
        {
            // With a pending request, the page switches to the requesting layout, shows the
            // requested count and masks every other item.
            HideRequestPart(true);
            Utils.SetActive(itemCountRight.gameObject, false);
            Utils.SetActive(itemRequestCount.gameObject, true);
			// The count comes from the first pending entry in the group, matching how
			// IsRequestingInGroup found it.
			requestedCount = GetRequestedItemCount(groupInfo.internalId);
            itemRequestCount.text = string.Format("{0}{1}", Utils.XLAT("marketplace_item_trade_request_quantity_status"), requestedCount);

            RefreshGoodsState(currentSelected);
        }
        else
        {
            Utils.SetActive(itemCountRight.gameObject, true);
            Utils.SetActive(itemRequestCount.gameObject, false);
        }

        // currentCount is reset along with the bar, so a fresh selection keeps sending disabled
        // until a quantity is chosen.
        if(currentCount > 0)
        {
            sendBtn.isEnabled = true;
        }
        else
        {
            sendBtn.isEnabled = false;
        }
    }

    /// <summary>
    /// Returns RequestWeigth of the first entry in the group, whether or not it is still
    /// requesting; with no entry it returns 0, so the whole capacity is available.
    /// </summary>
    private long CalRequestedWeight()
    {
        long requestWeight = 0;
        for(int i = 0; i < memberData.memberGoods.Count; i++)
        {
            if(memberData.memberGoods[i].DataKey.GroupId == groupInfo.internalId)
            {
                requestWeight = memberData.memberGoods[i].RequestWeigth;
                break;
            }
        }
        return requestWeight;
    }

    private void InitProgressBar(long maxCount)
    {
        progressBar.Init(0, maxCount);
    }

    /// <summary>
    /// The count argument is ignored; the quantity is read from the input label text and clamped to
    /// maxCount.
    /// </summary>
    private void OnProgressBarValueChanged(long count)
    {
        long parseCount = 0;
        // When the text is not a number, TryParse leaves parseCount at 0, which disables sending.
        long.TryParse(inputLable.text, out parseCount);
        if (parseCount > maxCount)
            parseCount = maxCount;

        currentCount = parseCount;
        if(parseCount > 0)
        {
            sendBtn.isEnabled = true;
        }
        else
        {
            sendBtn.isEnabled = false;
        }

        long leftWeight = leftMaxWeight;
        // Previews the weight left after this request. Example: leftMaxWeight 60, weight 25 and
        // count 2 leave 10.
        leftWeight -= currentSelected.MainInfo.weight * currentCount;
        RefreshLeftWeightDes(leftWeight);
    }

    public void OnRequestBtnClicked()
    {
        if (null == currentSelected)
            return;
        // The quantity is clamped again because maxCount can change after the quantity was chosen.
        if (currentCount > maxCount)
            currentCount = maxCount;
        
        Hashtable postData = new Hashtable();
        postData["item_id"] = currentSelected.MainInfo.itemId;
        postData["item_num"] = currentCount;
        MutualAidPayload.Instance.RequestMarketPlace(postData, OnRequestCallback);
    }

    /// <summary>
    /// 点击取消请求按钮回调
    /// </summary>
    public void OnCancelBtnClicked()
    {
        //弹出确认界面      
        var euiParam = new MessageBoxWith2Buttons.Parameter();
        euiParam.title = Utils.XLAT("id_uppercase_confirm");
        euiParam.yes = Utils.XLAT("id_uppercase_okay");
        euiParam.no = Utils.XLAT("id_uppercase_cancel");
        euiParam.content = Utils.XLAT("marketplace_item_trade_delete_request_description");
        euiParam.noCallback = null;
        // currentSelected is read when the user confirms, not when the popup opens.
        euiParam.yesCallback = () =>
        {
            Hashtable postData = new Hashtable();
            postData["item_id"] = currentSelected.MainInfo.itemId;
            MutualAidPayload.Instance.CancelMarketPlaceRequest(postData, OnCancelCallback);
        };
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", euiParam);
    }

    /// <summary>
    /// Only a successful request changes the page; on failure the layout is left as it was.
    /// </summary>
    private void OnRequestCallback(bool ret,object data)
    {
        if (ret)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // reply arriving after the page is gone does nothing.
            if (null == this)
                return;
            HideRequestPart(true);
            RefreshGoodsState(currentSelected);
			Utils.SetActive(itemCountRight.gameObject, false);
			Utils.SetActive(itemRequestCount.gameObject, true);
			// Shows the stored requestedCount as last computed by UpdateItemDetails.
			itemRequestCount.text = string.Format("{0}{1}", Utils.XLAT("marketplace_item_trade_request_quantity_status"), requestedCount);
			requestState.text = Utils.XLAT("marketplace_item_trade_requesting_status");
        }
    }

    /// <summary>
    /// On success, unmasks every item and restores the choosing layout; the current selection is
    /// kept.
    /// </summary>
    private void OnCancelCallback(bool ret, object data)
    {
        if (ret)
        {
            if (null == this)
                return;
            ReSelectableAllGoods();
            HideRequestPart(false);
        }
    }

    /// <summary>
    /// Masks every render except the given one.
    /// </summary>
    private void RefreshGoodsState(GoodsItemRender currentSelect)
    {
		for (int i = 0;i<renderList.Count;++i)
		{
			if (renderList[i] == currentSelect)
			{
				//选中的是已请求的则不需要mask
				renderList[i].ShowMask(false);
			}
			else
			{
				renderList[i].ShowMask(true);
			}
		}
    }

    //删掉遮罩
    private void ReSelectableAllGoods()
    {
        for(int i = 0; i < renderList.Count; i++)
        {
            renderList[i].ShowMask(false);
        }
    }

	/// <summary>
	/// true shows the requesting layout (cancel button, state text) and hides send, the bar and the
	/// total; false does the reverse.
	/// </summary>
	private void HideRequestPart(bool show)
	{
		sendBtn.gameObject.SetActive(!show);
		cancelBtn.gameObject.SetActive(show);
		requestState.gameObject.SetActive(show);
		if (show)
			requestState.text = Utils.XLAT("marketplace_item_trade_requesting_status");
		totalCount.gameObject.SetActive(!show);
		progressBar.gameObject.SetActive(!show);
	}

    /// <summary>
    /// Renders are unparented and deactivated first because GameObject.Destroy takes effect only at
    /// the end of the frame, and until then the table would still see them.
    /// </summary>
    private void ClearData()
    {
		for (int i = 0;i<renderList.Count;++i)
		{
			renderList[i].transform.parent = null;
			renderList[i].gameObject.SetActive(false);
			renderList[i].ItemSelectEvent -= OnItemSelectHandler;
			GameObject.Destroy(renderList[i].gameObject);
		}
		renderList.Clear();

		// After this, mainList is null until ShowContent fetches it again.
		if (mainList != null)
		{
			mainList.Clear();
			mainList = null;
		}
		
    }
}

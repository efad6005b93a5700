/*
 * Dialog that lets the player shorten a running job or march with speed-up items. OnOpen copies
 * the parameter into fields and subscribes to the per-second tick and to user data updates. OnShow
 * builds one row for each owned item not sold in the shop, then one for each shop item, keeps only
 * rows matching speedupType, sorts them and parents them under the table. Each tick updates the
 * progress bar, reveals the free speed-up row in the last minutes and leaves the dialog when the
 * timer ends. Closing or disabling destroys the rows and resets the type fields.
 */
using System;
using UnityEngine;
using UI;
using DB;
using System.Collections.Generic;
using System.Collections;

public class SpeedupMenu : Dialog 
{
    /// <summary>
    /// Passed to OnOpen. jobId names the timer, marchId is read by UseMarchSpeedItem, and tarBC
    /// lets UseFree ask that building's timer bar for the job.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public long jobId;
        public long marchId;
        public ItemBag.ItemType speedupType;
        public TimerType timerType;
        public string actionName;
        public BuildingController tarBC;
    }

    private long m_JobId = 0;
    public long JobId 
    {
        get { return m_JobId; }
        set { m_JobId = value; }
    }

	public long marchId = 0;
	
	public ItemBag.ItemType speedupType = ItemBag.ItemType.Invalid;
	public TimerType mTimerType = TimerType.TIMER_NONE;
	public string mActionName = "Default";
	public BuildingController mTarBC = null;
		
	public UILabel labelTitle;
	public UILabel labelBuildingName;
	public UILabel labelLvl;
	public UISlider sliderTime;
    public UISprite sliderForeNormal;
    public UISprite sliderForeFree;
	public UILabel labelTime;

	public UsedTips tip;

	public TypedShopItemUI template;
    public TypedShopItemUI freeItem;
	public UITable table;
	public UIScrollView scrollview;
	
	public UILabel goldVal;
	
    private List<TypedShopItemUI> m_Itemlist = new List<TypedShopItemUI>();
    /// <summary>
    /// Seconds remaining at or below which the free speed-up row appears (300 is five minutes).
    /// </summary>
    private int freeLimitSecond = 300;

	/// <summary>
	/// Only construction, upgrade and destruction timers allow a free speed-up; TIMER_NONE and
	/// every other type return false.
	/// </summary>
	public bool CanFreeSpeedup()
	{
		switch (mTimerType)
		{
		case TimerType.TIMER_NONE:
		{
			return false;
		}
		case TimerType.TIMER_CONSTRUCT:
		case TimerType.TIMER_UPGRADE:
		case TimerType.TIMER_DESTRUCT:
		{
			return true;
		}
		}
		return false;
	}

	public void OnSecond(int serverTime)
	{
		long jobId = m_JobId;
		JobHandle c_job = JobManager.Instance.GetJob(jobId);
		// A missing job reads as zero time left and zero duration.
		long t = c_job == null ? 0 : c_job.LeftTime ();
		long d = c_job == null ? 0 : c_job.Duration ();
		// Fill is elapsed time over total time; a 600 s job with 150 s left gives 0.75.
		sliderTime.value = (d - t) * 1.0f / d;
		labelTime.text = Utils.ConvertSecsToString (t);

        // The activeInHierarchy check makes this switch happen once. It swaps the slider's
        // foreground to the free sprite at the same width and re-lays the table so the new row
        // fits.
        if (mTimerType != TimerType.TIMER_NONE
            && t <= freeLimitSecond 
            && t > 0
            && !freeItem.gameObject.activeInHierarchy
            && CanFreeSpeedup())
        {
            freeItem.gameObject.SetActive(true);

            sliderForeFree.gameObject.SetActive(true);
            sliderForeFree.width = sliderForeNormal.width;
            sliderForeNormal.gameObject.SetActive(false);
            sliderTime.foregroundWidget = sliderForeFree;
            
            table.repositionNow = true;
            scrollview.ResetPosition();
        }

        // At one second or less the dialog leaves. It goes back when a back button is showing,
        // otherwise it closes. A missing job gives t of 0 and also ends up here.
        if(t <= 1)
        {
            if (null != uiManagerPanel.BT_Back && uiManagerPanel.BT_Back.gameObject.activeSelf)
            {
                OnGoBackPressed();
            }
            else
            {
                OnClosePressed();
            }
        }
	}

	void OnUserDataUpdate(long uid) 
	{
		if (uid == PlayerData.inst.uid) 
		{
			DB.UserData userData = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
			goldVal.text = userData.currency.gold.ToString();
		}
	}

	/// <summary>
	/// Restores the normal slider sprite so the next showing starts from it. The tick handler is
	/// dropped only while the oscillator still exists.
	/// </summary>
	void OnDisable()
	{
		CleanItems();

        sliderForeFree.gameObject.SetActive(false);
        sliderForeNormal.gameObject.SetActive(true);

		if(Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

    /// <summary>
    /// Adds owned items that have no shop entry. They join m_Itemlist before InsertItems adds the
    /// shop items, and AddItem filters both by type.
    /// </summary>
    private void FirstInsterItems()
    {
        List<DB.ConsumableItemData> itemsNoInShop = ItemBag.Instance.GetItemsNoInShop(speedupType);
        for (int i = 0; i < itemsNoInShop.Count; i++)
        {
            DB.ConsumableItemData item = itemsNoInShop[i];
            AddItem(null, item);
        }
    }

    void InsertItems()
	{
        // The free row's handler is added here and removed in CleanItems under the same
        // CanFreeSpeedup result. The row stays hidden until OnSecond shows it.
        if (mTimerType != TimerType.TIMER_NONE && CanFreeSpeedup())
        {
            freeItem.onFreePressed += UseFree;
            freeItem.SetFree(freeLimitSecond);
        }

        freeItem.gameObject.SetActive(false);
        sliderTime.foregroundWidget = sliderForeNormal;

        List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItems("shop", string.Empty);
        for (int i = 0; i < shopItems.Count; i ++)
        {
            ShopStaticInfo info = shopItems[i];
            AddItem(info, null);
        }

        // Rows are ordered by ascending ItemValue, with owned-only and shop rows mixed together.
        m_Itemlist.Sort(Compare);
        PushItemToTable();
        
		table.repositionNow = true;
		scrollview.ResetPosition();
	}

    private int Compare(TypedShopItemUI shopItem, TypedShopItemUI shopItemB)
    {
        return shopItem.ItemValue.CompareTo(shopItemB.ItemValue);
    }

    private void PushItemToTable()
    {
        for (int i = 0; i < m_Itemlist.Count; i++)
        {
            TypedShopItemUI itemUi = m_Itemlist[i];
            // AddItem creates rows under this dialog; they are only moved into the table here,
            // reset to the table's origin so the reposition places them.
            itemUi.gameObject.transform.parent = table.gameObject.transform;
            itemUi.gameObject.transform.localPosition = Vector3.zero;
            itemUi.gameObject.transform.localRotation = Quaternion.identity;
            itemUi.gameObject.transform.localScale = Vector3.one;
            itemUi.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Takes the item id from the shop entry when shopInfo is given, otherwise from itemData, so
    /// one of the two must be non-null. Items of a type other than speedupType are skipped. March
    /// speed-ups wire to the march handlers and all others to the job handlers.
    /// </summary>
    private void AddItem(ShopStaticInfo shopInfo, DB.ConsumableItemData itemData = null)
	{
        long itemID = 0;

        if (shopInfo != null)
        {
            itemID = shopInfo.Item_InternalId;
        }
        else
        {
            itemID = itemData.internalId;
        }


        ItemStaticInfo PropInfo = ConfigManager.inst.DB_Items.GetItem(itemID);

        if (PropInfo.Type == speedupType)
        {
            GameObject go = NGUITools.AddChild(gameObject, template.gameObject);
            TypedShopItemUI tui = go.GetComponent<TypedShopItemUI>();
            tui.info = shopInfo;
            tui.itemData = itemData;
            tui.SetNormal();

            if (speedupType == ItemBag.ItemType.marchspeed)
            {
                tui.onUsePressed += UseMarchSpeedItem;
                tui.onBuyAndUsePressed += BuyAndUseMarchSpeedItem;
            }
            else
            {
                tui.onUsePressed += UseItem;
                tui.onBuyAndUsePressed += BuyAndUseItem;
            }

            m_Itemlist.Add(tui);
        }
	}
	
	/// <summary>
	/// Runs on close, on go back and on disable. It destroys every row, resets speedupType and
	/// mTimerType to their empty values and hides the building name label.
	/// </summary>
	void CleanItems()
	{
        if (CanFreeSpeedup())
        {
            freeItem.onFreePressed -= UseFree;
            freeItem.gameObject.SetActive(false);
        }

        for (int i = 0; i < m_Itemlist.Count; i++)
        {
            TypedShopItemUI shopUi = m_Itemlist[i];
            RemoveItem(shopUi);
        }
        m_Itemlist.Clear();

		speedupType = ItemBag.ItemType.Invalid;
		mTimerType = TimerType.TIMER_NONE;
		labelBuildingName.gameObject.SetActive (false);
	}

    /// <summary>
    /// Removes all four handlers because this method doesn't know which pair AddItem attached;
    /// removing a delegate that was never attached does nothing.
    /// </summary>
    private void RemoveItem(TypedShopItemUI shopItem)
    {
        shopItem.onUsePressed -= UseMarchSpeedItem;
        shopItem.onBuyAndUsePressed -= BuyAndUseMarchSpeedItem;
        shopItem.onUsePressed -= UseItem;
        shopItem.onBuyAndUsePressed -= BuyAndUseItem;

        GameObject.Destroy(shopItem.gameObject);
    }

	/// <summary>
	/// With a target building, the job id comes from its timer bar's FreeEndBuild, and a result of
	/// 0 stops before any request. Without a target building, m_JobId is used.
	/// </summary>
	public void UseFree()
	{
        long jobId = m_JobId;

        if (null != mTarBC)
        {
            if (null != mTarBC)
            {
                CityTimerbar cityTimerbar = mTarBC.GetComponentInChildren<CityTimerbar>();
                if (null != cityTimerbar)
                {
                    jobId = cityTimerbar.FreeEndBuild();
                }
            }

            if (jobId == 0)
            {
                return;
            }
        }
     

		ItemBag.Instance.UseFreeSpeedup (jobId, (bool ret, object data) => {
            freeItem.Refresh();
		});
	}


    public void UseItem(TypedShopItemUI itemUI)
    {
	    JobHandle handler = JobManager.Instance.GetJob (m_JobId);

	    if (handler == null)
	    {
	        return;
	    }

	    long leftTime = handler.LeftTime();
	    // Nothing is sent for a missing job, or for one with a second or less left, which is the
	    // point at which OnSecond leaves the dialog.
	    if (leftTime <= 1)
	    {
	        return;
	    }

        // The request carries the server's job id and falls back to the local id when the server
        // id is 0.
        long serverID = handler.ServerJobID;
        if (serverID == 0)
            serverID = m_JobId;

        Hashtable apiHashtable = new Hashtable();
        apiHashtable["job_id"] = serverID;
        apiHashtable["type"] = speedupType.ToString();

        ItemBag.Instance.UseItem(itemUI.Item_ID, 1, apiHashtable, (ret1, data1) =>
        {
            long count = ItemBag.Instance.GetItemCount(itemUI.Item_ID);
            // A row for an owned-only item (no shop entry) is removed once none are left; shop
            // rows stay so the item can still be bought.
            if (count == 0 && itemUI.info == null)
            {
                RemoveItem(itemUI);
                table.repositionNow = true;
                scrollview.ResetPosition();
                if (m_Itemlist.Contains(itemUI))
                {
                    m_Itemlist.Remove(itemUI);
                }
            }
            else
            {
                itemUI.Refresh();
            }
        });
	}

    public void BuyAndUseItem(TypedShopItemUI itemUI)
    {
        if (itemUI.info == null)
        {
            return;
        }

        JobHandle handler = JobManager.Instance.GetJob(m_JobId);

        if (handler == null)
        {
            return;
        }

        long leftTime = handler.LeftTime();

        if (leftTime <= 1)
        {
            return;
        }

        long serverID = handler.ServerJobID;
        if (serverID == 0)
            serverID = m_JobId;

        Hashtable apiHashtable = new Hashtable();
        apiHashtable["job_id"] = serverID;
        apiHashtable["type"] = speedupType.ToString();

        ItemBag.Instance.BuyAndUseShopItem(itemUI.info.internalId, 1, apiHashtable, (ret1, data1) =>
        {
            itemUI.Refresh();
            if (itemUI.info != null)
            {
                PlayTipAnim(itemUI.transform.position, itemUI.info);
            }
            else
            {
                PlayTipAnim(itemUI.transform.position, itemUI.itemData);
            }
            
        });
    }

    public void UseMarchSpeedItem(TypedShopItemUI itemUI)
    {
        // Nothing is sent once the march's end time has passed on the server clock.
        long endTime = DBManager.inst.DB_March.Get(marchId).endTime;
        if (NetServerTime.inst.ServerTimestamp > endTime)
        {
            return;
        }

        Hashtable extraParams = new Hashtable();
        extraParams.Add("march_id", marchId);
        extraParams.Add("march_owner_uid", DBManager.inst.DB_March.Get(marchId).ownerUid);
        extraParams.Add("march_type", "pvp");
        ItemBag.Instance.UseItem(itemUI.Item_ID, 1, extraParams, (ret, data) =>
        {
            itemUI.Refresh();
        });
    }

    public void BuyAndUseMarchSpeedItem(TypedShopItemUI itemUI)
    {
        if (itemUI.info == null)
        {
            return;
        }

        JobHandle job = JobManager.Instance.GetJob(m_JobId);

        // Unlike UseMarchSpeedItem, this reads the march id from the job's data table under
        // marchId, shadowing the field. Without that key nothing happens.
        Hashtable tempData = job.Data as Hashtable;
        if (tempData != null && tempData.ContainsKey("marchId"))
        {
            long marchId = (long)tempData["marchId"];

            long endTime = DBManager.inst.DB_March.Get(marchId).endTime;
            if (NetServerTime.inst.ServerTimestamp > endTime)
            {
                return;
            }

            Hashtable extraParams = new Hashtable();
            extraParams.Add("march_id", marchId);
            extraParams.Add("march_owner_uid", DBManager.inst.DB_March.Get(marchId).ownerUid);
            extraParams.Add("march_type", "pvp");
            ItemBag.Instance.BuyAndUseShopItem(itemUI.info.internalId, 1, extraParams, (ret, data) =>
            {
                itemUI.Refresh();
                PlayTipAnim(itemUI.transform.position, itemUI.info);
            });
        }
    }

    private void PlayTipAnim(Vector3 pos, ShopStaticInfo shopInfo)
	{
		GameObject go = Utils.DuplicateGOB(tip.gameObject);
        // A null shop entry shows the fixed text free speedup.
        go.GetComponent<UsedTips>().SetContent(shopInfo == null ? "free speedup" : shopInfo.LOC_ID, pos);
	}

    private void PlayTipAnim(Vector3 pos, DB.ConsumableItemData itemData)
    {
        GameObject go = Utils.DuplicateGOB(tip.gameObject);
        ItemStaticInfo info =  ConfigManager.inst.DB_Items.GetItem(itemData.internalId);

        go.GetComponent<UsedTips>().SetContent(info == null ? "free speedup" : info.Loc_Name_Id, pos);
    }

	public void OnTipAnimEnd()
	{}

	public void OnBuyCoinPressed()
	{
		Utils.PopUpCommingSoon ();
	}
	
	public void OnClosePressed()
	{
		CleanItems ();
        UIManager.inst.CloseDlg(null);
	}

    public void OnGoBackPressed()
    {
        CleanItems();
        UIManager.inst.BackToPreDlg(null, null);
    }

    /// <summary>
    /// OnShow starts this with 0.05 seconds, repeating the re-layout that InsertItems already
    /// requested.
    /// </summary>
    IEnumerator DelayReposition(float dt)
    {
        yield return new WaitForSeconds(dt);
        table.repositionNow = true;
        scrollview.ResetPosition();    
    }

	/// <summary>
	/// Expects a SpeedupMenu.Parameter. The tick subscription made here is removed in OnClose or
	/// OnDisable.
	/// </summary>
	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);

		Oscillator.Instance.secondEvent += OnSecond;
		DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
        
		SpeedupMenu.Parameter p = orgParam as SpeedupMenu.Parameter;
		JobId = p.jobId;
		marchId = p.marchId;
		speedupType = p.speedupType;
		mTimerType = p.timerType;
		mActionName = p.actionName;
		mTarBC = p.tarBC;
	}


	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		FirstInsterItems();
		InsertItems ();
		// The title and gold amount are filled only for timed jobs; with TIMER_NONE they keep
		// their previous text.
		if (mTimerType != TimerType.TIMER_NONE)
		{
			labelTitle.text = string.Format("SPEED UP {0}", mActionName);
			OnUserDataUpdate (PlayerData.inst.uid);
            
		}
		StartCoroutine(DelayReposition(0.05f));
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
	}

	/// <summary>
	/// Undoes both subscriptions made in OnOpen, and checks IsAvailable before touching the
	/// oscillator.
	/// </summary>
	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);

		if(Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}

		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
	}
}

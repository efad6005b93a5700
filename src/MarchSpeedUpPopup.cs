/*
 * Popup that speeds up one moving march. OnOpen takes the march record from its parameter, finds
 * the live march controller, and shows the pit grid or the normal item grid depending on whether
 * the player is in the pit. Item use and purchase go through ItemBag, and the pit speed-up goes
 * through a direct server request. Each success plays a sound and calls Update, which redraws the
 * timer, pans the camera to the troops, and closes the popup once the march stops moving. Item DB
 * events re-initialise the item renderers while the popup is open.
 */
using UI;
using UnityEngine;
using System.Collections;
using DB;

public class MarchSpeedUpPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public MarchData marchData;
    }

    public UIProgressBar m_Progress;
    public UILabel m_Status;
    public UILabel m_Timer;
    public UIGrid m_Grid;
    public UIGrid m_PitGrid;
    public MarchSpeedUpItemRenderer[] m_Items;
    public PitMarchSpeedUpItemRenderer[] m_PitItems;
    private Parameter m_Parameter;
    private March.March m_MarchControler;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        m_Parameter = orgParam as Parameter;
        // Without a Parameter the popup stays empty and never subscribes to item events.
        if (m_Parameter == null)
        { 
            return; 
        }

        // Looked up by march id so that Update can follow the troop view on the map.
        m_MarchControler = GameEngine.Instance.marchSystem.marches[m_Parameter.marchData.marchId];

        NGUITools.SetActive(m_Grid.gameObject, !PlayerData.inst.IsInPit);
        NGUITools.SetActive(m_PitGrid.gameObject, PlayerData.inst.IsInPit);

        if (PlayerData.inst.IsInPit)
        {
            UpdatePitItems();
        }
        else
        {
            UpdateItems();
        }
        Update();

        /// Item数据发生变化时实时刷新数据
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataRemoved;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Removes the handlers added in OnOpen; removing a handler that was never added is
        // harmless for C# events.
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataRemoved;
    }

    /// 更新一系列的Item到UI
    private void UpdateItems()
    {
        for (int i = 0; i < m_Items.Length; i++)
        {
            MarchSpeedUpItemRenderer item = m_Items[i];
            item.Initialize(OnUseOrPurchase);
        }
    }

    private void UpdatePitItems()
    {
        for(int i=0; i<m_PitItems.Length; i++)
        {
            PitMarchSpeedUpItemRenderer item = m_PitItems[i];
            item.Initialize(OnUsePitSpeedUp);
        }
        m_PitGrid.Reposition();
    }
        
    /// 当Item数据发生变化的时候更新数据
    private void OnItemDataChanged(long itemId)
    {
        UpdateItems();

    }

    /// 当Item数据被移除的时候更新数据
    private void OnItemDataRemoved(long itemId)
    {
        UpdateItems();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnUsePitSpeedUp()
    {
        // Sends the march id, plus the owner uid read from the march DB, to the pit speed-up
        // action.
        Hashtable postData = new Hashtable();
        postData.Add("march_id", m_Parameter.marchData.marchId);
        postData.Add("march_owner_uid", DBManager.inst.DB_March.Get(m_Parameter.marchData.marchId).ownerUid);
        MessageHub.inst.GetPortByAction("Abyss:marchSpeedUp").SendRequest(postData, delegate(bool ret, object data)
        {
            if (ret)
            {
                Hashtable hashTable = data as Hashtable;
                // A reply carrying errno ends handling before any refresh.
                if (hashTable != null && hashTable.ContainsKey("errno"))
                {
                    int result = 0;
                    int.TryParse(hashTable["errno"].ToString(), out result);
                    return;
                }

                /// refresh march_speedup time
                if (hashTable != null && hashTable.ContainsKey("march_speedup"))
                {
                    int marchSpeedUp = 0;
                    // If the value is not a string, the cast gives null, TryParse fails and the
                    // stored count becomes 0.
                    int.TryParse(hashTable["march_speedup"] as string, out marchSpeedUp);
                    PitExplorePayload.Instance.PitSpeedUpTimes = marchSpeedUp;
                }

                // Skips the refresh when the popup object no longer exists by the time the reply
                // arrives.
                if (this != null)
                {
                    UpdatePitItems();
                    AudioManager.Instance.PlaySound("sfx_march_speed_up", false);
                    Update();
                }
            }
            
        }, true);
    }

    /// <summary>
    /// Both paths first recheck that the march is still marching or returning, and close the popup
    /// otherwise. They then attach march id, owner uid and march_type "pvp" to a request for one
    /// item.
    /// </summary>
    private void OnUseOrPurchase(ShopStaticInfo shopInfo, bool purchase)
    {
        if (purchase)
        {
            MarchData data = m_Parameter.marchData;
            if (data == null || (data.state & (MarchData.MarchState.marching | MarchData.MarchState.returning)) == 0)
            {
                OnClosePressed();
                return;
            }

            // When currency is short, this traces the click, shows the gold tip and closes every
            // popup instead of buying.
            int price = ItemBag.Instance.GetShopItemPrice(shopInfo.ID);
            if (price > PlayerData.inst.hostPlayer.Currency)
            {
                OperationTrace.TraceClickGetMoreButton(this.name);
                Utils.ShowNotEnoughGoldTip();
                UIManager.inst.CloseAllPopup();
                return;
            }

            Hashtable extraProperties = new Hashtable();
            extraProperties.Add("march_id", data.marchId);
            extraProperties.Add("march_owner_uid", DBManager.inst.DB_March.Get(data.marchId).ownerUid);
            extraProperties.Add("march_type", "pvp");

            ItemBag.Instance.BuyAndUseShopItem(shopInfo.ID, extraProperties, OnUseCallback, 1);
        }
        else
        {
            MarchData data = m_Parameter.marchData;

            if (data == null || (data.state & (MarchData.MarchState.marching | MarchData.MarchState.returning)) == 0)
            {
                OnClosePressed();
                return;
            }

            Hashtable extraProperties = new Hashtable();
            extraProperties.Add("march_id", data.marchId);
            extraProperties.Add("march_owner_uid", DBManager.inst.DB_March.Get(data.marchId).ownerUid);
            extraProperties.Add("march_type", "pvp");

            ItemBag.Instance.UseItem(shopInfo.Item_InternalId, 1, extraProperties, OnUseCallback);
        }
    }

    /// <summary>
    /// Only a successful result plays the sound and refreshes; an exception thrown during the
    /// refresh is swallowed.
    /// </summary>
    private void OnUseCallback(bool ret, object data)
    {
        if (ret)
        {
            try
            {
                AudioManager.Instance.PlaySound("sfx_march_speed_up", false);
                Update();
                
            }
            catch
            {
                D.warn("[MarchSpeedUpPopup]OnUseCallback: popup has been closed.");
            }
        }
    }
    
    

    /// <summary>
    /// Closes the popup when there is no record, the march is done or no longer moving, or no time
    /// remains; otherwise it draws state, timer and progress.
    /// </summary>
    private void Update()
    {
        if (m_Parameter.marchData == null || m_Parameter.marchData.state == DB.MarchData.MarchState.done
            || (m_Parameter.marchData.state & (DB.MarchData.MarchState.marching | DB.MarchData.MarchState.returning)) == 0
            || m_Parameter.marchData.endTime - NetServerTime.inst.ServerTimestamp <= 0)
        {
            OnClosePressed();
            return;
        }
            

        if (m_Parameter.marchData != null)
        {
            m_Status.text = m_Parameter.marchData.loc_marchState;

            long remainTime = m_Parameter.marchData.endTime - NetServerTime.inst.ServerTimestamp;
            long totalTime = m_Parameter.marchData.endTime - m_Parameter.marchData.startTime;

            // Progress counts up from the start: start 1000, end 1200 and now 1150 give remain 50
            // and total 200, so the value is 1 - 0.25 = 0.75.
            m_Progress.value = 1.0f - remainTime / (float)totalTime;
            m_Timer.text = Utils.FormatTime(remainTime, false, false, true);
        }

        // Centers the tile camera on the troops' circle button, then sets the map's current KXY
        // from where the camera ends up, so the map follows the march.
        if (m_MarchControler != null && m_MarchControler.troopsView != null && m_MarchControler.troopsView._circleBtnParent != null)
        {
            UI.UIManager.inst.tileCamera.SetTargetLookPosition(m_MarchControler.troopsView._circleBtnParent.position, false);

            var targetWorldPosition = UI.UIManager.inst.tileCamera.transform.position;
            PVPSystem.Instance.Map.CurrentKXY = m_Parameter.marchData.MapData.ConvertWorldPositionToTileKXY(targetWorldPosition);
        }
    }
}

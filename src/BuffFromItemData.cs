/*
 * Adapts an item-granted boost to BuffUIData; Data holds a BoostStaticInfo, and Refresh copies its
 * name, description, icon, category and type. FindItems gathers, for that category and type, the
 * items the player owns plus unowned ones on sale in the shop, ordered by Priority. Progress,
 * remaining time and the remaining text all read the job that JobManager holds for the boost
 * type's job event. A started job reports the share of its duration still left, while a job
 * scheduled for later reports its wait. When clicks are allowed and no cooldown is left, a click
 * opens the item list dialog with this object as its data.
 */
using System;
using System.Collections.Generic;
using Logs;
using UI;
using I2.Loc;

public class BuffFromItemData : BuffUIData
{
    private List<ItemStaticInfo> _totalItems;
    public BuffFromItemData()
    {

    }

    private List<ItemStaticInfo> currentitems = new List<ItemStaticInfo>();
    public List<ItemStaticInfo> Currentitems
    {
        get { return currentitems; }
    }

    public override void Refresh()
    {
        BoostStaticInfo info = Data as BoostStaticInfo;

        //Desc
        Name = ScriptLocalization.Get(info.Loc_Name, true);
        Desc = ScriptLocalization.Get(info.Loc_Description, true);

        this.Icon = info.Image;
        // IconPath puts the UI texture folder from Utils in front of the image name.
        IconPath = Utils.GetUITextPath() + info.Image;

        Category = info.Category;
        Type = info.Type;
    }

    //查找分类下的物品
    public List<ItemStaticInfo> FindItems()
    {
        BoostStaticInfo baseData = Data as BoostStaticInfo;
        List<ItemStaticInfo> list = new List<ItemStaticInfo>();
        List<ItemStaticInfo> buyList = new List<ItemStaticInfo>();
        foreach (var item in ConfigManager.inst.DB_Boosts.Item2Boosts)
        {
            if (item.Value.Category == this.Category)
            {
                if(item.Value.Type != baseData.Type)
                    continue;

                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.Value.Item_InternalID);
                // Owned items are listed even if not on sale; unowned ones need a shop id above 0
                // and OnSale true.
                if (ItemBag.Instance.GetItemCount(item.Value.Item_InternalID) > 0)
                {
                    list.Add(info);
                }
                else
                {
                    if (info != null && item.Value.ShopItemID > 0 && item.Value.OnSale == true)
                    {
                        buyList.Add(info);
                    }
                }
            }
        }

        // Owned entries are added before buyable ones, but the sort below decides the final order;
        // List.Sort is not stable, so items of equal priority may change places.
        list.AddRange(buyList);
        
        list.Sort(CompareItem2);
        
        _totalItems = list;
        return _totalItems;
    }

    private int CompareItem2(ItemStaticInfo a, ItemStaticInfo b)
    {
        // Ascending order, so priority 1 comes before 5.
        return a.Priority.CompareTo(b.Priority);//小的放前
    }

    public override bool IsRunning()
    {
        // Running means positive progress, so a job scheduled to start later counts as running
        // too.
        return GetProgressValue() > 0;
    }

    public override long RemainTime()
    {
        if(IsRunning())
        {
            BoostStaticInfo baseData = Data as BoostStaticInfo;
            JobHandle handle = GetJob(baseData.Type);
            if (handle != null)
            {
                // A started job returns its left time; one not yet started returns the wait until
                // it begins.
                if (handle.StartTime() <= NetServerTime.inst.ServerTimestamp)
                {
                    return handle.LeftTime();
                }
                else
                {
                    long t1 = handle.StartTime() - NetServerTime.inst.ServerTimestamp;
                    return t1;
                }
            }
        }

        return 0;
    }
    
    public override float GetProgressValue()
    {
        BoostStaticInfo baseData = Data as BoostStaticInfo;
        JobHandle handle = GetJob(baseData.Type);
        if (handle != null)
        {
            if (handle.StartTime() <= NetServerTime.inst.ServerTimestamp)
            {
                // e.g. 600 left of a 1800 duration gives about 0.33.
                float value = handle.LeftTime() / (float)handle.Duration();
                return value; 
            }
            else
            {
                long t0 = 10;//剩余预约秒数
                long t1 = handle.StartTime() - NetServerTime.inst.ServerTimestamp;
                // Before the start, progress is the wait divided by 10, so a start 5 away gives
                // 0.5 and one 20 away gives 2.
                float value = t1 / (float)t0; 
                return value;
            }
        }

        return 0;
    }

    public override String GetRemainDesc()
    {
        BoostStaticInfo baseData = Data as BoostStaticInfo;
        
        JobHandle handle = GetJob(baseData.Type);
        
        if (handle != null)
        {
            // Only a job that has not started yet gets the notice text with its wait; every other
            // case falls back to the base text.
            if (handle.StartTime() > NetServerTime.inst.ServerTimestamp)
            {
                long t1 = handle.StartTime() - NetServerTime.inst.ServerTimestamp;
                
                string des = Utils.XLAT("boost_attackfreeze_notice", new object[2]
                {
                    "0",
                    t1
                });
                return des;
            }
        }   
        
        return base.GetRemainDesc();
    }

    public override void OnMenuItemClick()
    {
        if(!ListenerClick()) return;
        
        // While a cooldown remains, the click does nothing.
        if (GetLeftCdTime() <= 0)
        {
            BoostsItemsDlg.BoostListDialogParameter baseageParam = new BoostsItemsDlg.BoostListDialogParameter();
            baseageParam.data = this;
        
            UIManager.inst.OpenDlg("Boost/Boosts_Items",baseageParam, true, true, true);
        }
    }
    
    JobHandle GetJob(BoostType type)
    {
        // The boost type is mapped to its job event and the single job of that class is fetched;
        // callers treat null as no active boost.
        JobEvent evt = Utils.BoostType2JobEvent(type);
        JobHandle hand = JobManager.Instance.GetSingleJobByClass(evt);
        return hand;
    }
    
}

/*
 * Shows the gems that fit one slot type as a selectable grid, keeps one gem highlighted and
 * mirrors it in a detail panel, and shows a count against the bag capacity. Init maps the bag type
 * to a slot type, stores the wanted selection and builds the list at once. After that, gem
 * database change and remove events only set a dirty flag, and Update rebuilds at most once per
 * frame. A rebuild reuses pooled widgets and selects the stored gem, or else the first one; that
 * id is what the refine dialog opens with.
 */
using DB;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GemContent : MonoBehaviour
{
    public GameObject empty;
    public UIGrid grid;
    public EquipmentGemComponent template;
    public UIScrollView scrollView;
    public GemInfoContent gemInfo;

    // Support
    public UILabel lblAmount;

    List<EquipmentGemComponent> widgetList;
    List<GemData> dataList;  
    EquipmentGemComponent current;
    long currentSelectInfoID;
    GemConstant.SlotType slotType;
    bool isDirty = false;

    /// <summary>
    /// Any bag type other than Hero and DragonKnight falls back to the lord slot type.
    /// </summary>
    GemConstant.SlotType ToSlotType(BagType bagType)
    {
        var type = GemConstant.SlotType.lord;
        switch(bagType)
        {
            case BagType.Hero:
                type = GemConstant.SlotType.lord;
                break;
            case BagType.DragonKnight:
                type = GemConstant.SlotType.dragon_knight;
                break;
        }
        return type;
    }
    /// <summary>
    /// Subscription follows the enable state, so a hidden panel ignores gem changes. OnDisable
    /// removes the same two handlers only while the engine reports that it is available.
    /// </summary>
    void OnEnable()
    {
        DBManager.inst.DB_Gems.onDataChanged += OnGemDataChanged;
        DBManager.inst.DB_Gems.onDataRemove += OnGemDataChanged;
    }

    void OnDisable()
    {
        if(GameEngine.IsAvailable)
        {
            DBManager.inst.DB_Gems.onDataChanged -= OnGemDataChanged;
            DBManager.inst.DB_Gems.onDataRemove -= OnGemDataChanged;
        }
    }

    /// <summary>
    /// Change and remove events share this handler. Because the work is batched through the flag,
    /// several events in one frame cause a single rebuild in Update.
    /// </summary>
    void OnGemDataChanged(long uid, long gemId)
    {
        isDirty = true;
    }
    void Update()
    {
        if(isDirty)
        {
            UpdateUI();
            isDirty = false;
        }
    }

    public void Init(BagType bagType, long selectedGemId)
    {
        slotType = ToSlotType(bagType);
        currentSelectInfoID = selectedGemId;
        UpdateUI();
    }

    /// <summary>
    /// Orders gems by type ascending, with GemType.none pushed to the end as 99. Ties are broken by
    /// level descending, then by config id, then by instance id. Example: two gems of the same type
    /// at levels 3 and 5 put the level 5 gem first, because the level comparison is negated.
    /// </summary>
    int SortMethod(GemData x, GemData y)
    {
        if(x.GemType != y.GemType)
        {
            var sortX = (x.GemType == GemConstant.GemType.none) ? 99 : (int)x.GemType;
            var sortY = (y.GemType == GemConstant.GemType.none) ? 99 : (int)y.GemType;
            return sortX.CompareTo(sortY);
        }
        else if (x.Level != y.Level)
        {
            return  -x.Level.CompareTo(y.Level);
        }
        else if (x.ConfigId == y.ConfigId)
        {
            return x.ID.CompareTo(y.ID);
        }
        else
        {
            return x.ConfigId.CompareTo(y.ConfigId);
        }
    }

    void UpdateUI()
    {
        // Clearing current first lets the loop below find the stored id afresh. If that gem is no
        // longer in the list, the fallback further down picks the first widget.
        current = null;
        dataList = DBManager.inst.DB_Gems.GetGemsBySlotType(slotType);
        dataList.Sort(SortMethod);
        empty.SetActive(dataList.Count == 0);

        // Widgets are built from the wrapper list, not from dataList, so the wrapper count and
        // order decide what is displayed.
        var wrapperList = GemManager.Instance.GetGemDataWrapper(dataList);

        if (widgetList == null)
        {
            widgetList = new List<EquipmentGemComponent>();
        }
        else
        {
            // All pooled widgets are hidden first. The loop below reactivates only as many as
            // there are wrappers, so extra widgets from a longer earlier list stay hidden rather
            // than being destroyed.
            for (int i=0;i<widgetList.Count;i++)
            {
                var component = widgetList[i];
                NGUITools.SetActive(component.gameObject, false);
            }
        }

        for(int i=0, count=wrapperList.Count;i<count;++i)
        {
            EquipmentGemComponent component;
            if(i < widgetList.Count)
            {
                component = widgetList[i];
            }
            else
            {
                // New widgets are cloned from the template only when the pool is too short, and
                // the selection callback is wired once, at creation.
                var go = NGUITools.AddChild(grid.gameObject, template.gameObject);
                component = go.GetComponent<EquipmentGemComponent>();
                component.OnSelectedHandler = OnSelectedHandler;
                widgetList.Add(component);
            }
            NGUITools.SetActive(component.gameObject, true);

            var wrapper = wrapperList[i];
            component.FeedData(new EquipmentGemComponentData(wrapper));
            if (component.gemDataWrapper.GemData.ID == currentSelectInfoID)
            {
                current = component;
                current.Select = true;
            }
        }
        lblAmount.text = string.Format("{0}/{1}", DBManager.inst.DB_Gems.GetSocketableGemCount(slotType), GemManager.Instance.GetGemBagCapacity());

        // The wrapperList check matters because widgetList may still hold hidden widgets from an
        // earlier build. With no wrappers, widget 0 would be a hidden leftover.
        if(current == null && widgetList.Count > 0 && wrapperList.Count > 0)
        {
            current = widgetList[0];
            current.Select = true;
            currentSelectInfoID = current.gemDataWrapper.GemData.ID;
        }

        if (current == null)
        {
            gemInfo.gameObject.SetActive(false);
        }
        else
        {
            gemInfo.gameObject.SetActive(true);
            gemInfo.showInfo(current);
        }
        // Scroll position resets and the grid repositions on every rebuild, including rebuilds
        // triggered by data changes.
        scrollView.ResetPosition();
        grid.repositionNow = true;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Clicks are ignored while nothing is selected and when the clicked gem is the one already
    /// selected, so the detail panel refreshes only on a real change.
    /// </summary>
    void OnSelectedHandler(EquipmentGemComponent selected)
    {
        if (current != null && current.gemDataWrapper.GemData.ID != selected.gemDataWrapper.GemData.ID)
        {
            currentSelectInfoID = selected.gemDataWrapper.GemData.ID;
            current.Select = false;
            current = selected;
            current.Select = true;

            gemInfo.gameObject.SetActive(true);
            gemInfo.showInfo(current);

        }
    }

    /// <summary>
    /// Passes the stored selection id, which UpdateUI and OnSelectedHandler keep in step with the
    /// highlighted widget.
    /// </summary>
    public void OnEatGemsClicked()
    {
        UI.UIManager.inst.OpenDlg("Gem/EquipmentGemRefineDlg", new EquipmentGemRefineDlg.Parameter
        {
            gemId = currentSelectInfoID,
            slotType = slotType
        }, true, true, true);
    }
}

/*
 * Shows a fixed list of items and counts supplied by the opener. Each dictionary entry becomes an
 * icon under the table with an X-prefixed count, and pressing or clicking an icon shows that
 * item's tip. The claim button only closes the popup, which then runs the opener's callback. Icons
 * are disposed and destroyed when the popup hides.
 */
using UI;
using UnityEngine;

public class RewardDetailPopUp : UI.Popup
{
    /// <summary>
    /// Icons spawned by GetItem and destroyed in Clear.
    /// </summary>
    private System.Collections.Generic.List<Icon> items = new System.Collections.Generic.List<Icon>();
    public class Parameter : UI.Popup.PopupParameter
    {
        public int reward_id;
        public string title;
        public System.Action onCloseHandler;
        /// <summary>
        /// Maps item id to count. It must be non-null, since CreateRewardItem iterates its keys.
        /// </summary>
        public System.Collections.Generic.Dictionary<long, int> items;
    }

    public UILabel title;
    public UIButton claimBt;
    public UITable table;
    public Icon rewardItemPrefab;
    public UIScrollView scrollView;
    private int reward_id;
    private int XPRewrds;
    public System.Action onCloseHandler;
    public UILabel normalTip;

    private System.Collections.Generic.Dictionary<long, int> _items = new System.Collections.Generic.Dictionary<long, int>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;

        if (param != null)
        {
            reward_id = param.reward_id;
            title.text = param.title;
            onCloseHandler = param.onCloseHandler;
            // The dictionary reference is kept as given; it is not copied.
            _items = param.items;
            UpdateUI();
            AddEventHandler();
        }
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
        if (onCloseHandler != null)
        {
            onCloseHandler();
        }
    }

    private void Clear()
    {
        foreach (Icon item in items)
        {
            item.Dispose();
            NGUITools.SetActive(item.gameObject, false);
            GameObject.Destroy(item.gameObject);
        }

        items.Clear();
    }

    //------------------------------------------------------------------------------
    private void AddEventHandler()
    {

    }

    //------------------------------------------------------------------------------
    private void RemoveEventHandler()
    {

    }


    //------------------------------------------------------------------------------
    private void UpdateUI()
    {
        CreateRewardItem();
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
    }

    //------------------------------------------------------------------------------
    private void CreateRewardItem()
    {
        // Icons follow the dictionary's enumeration order. E.g. an entry with count 5 shows X5.
        foreach (var item in _items.Keys)
        {
            Icon gi = GetItem();
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item);
            int count = _items[item];
            IconData data = new IconData(info.ImagePath, new string[] { "X"+count.ToString() });
            // The long key is boxed as a long, which the unboxing casts in the tip handlers
            // expect.
            data.Data = item;
            gi.StopAutoFillName();
            gi.OnIconClickDelegate = OnIconClick;
            gi.OnIconPressDelegate = OnIconPress;
            gi.OnIconRelaseDelegate = OnIconRelease;
            
            gi.FeedData(data);
        }
    }

    //------------------------------------------------------------------------------
    private void OnIconClick(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long itemId = (long)(iconData.Data);
            Utils.ShowItemTip(itemId, icon.mBorder);
        }
    }
    //------------------------------------------------------------------------------
    private void OnIconPress(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long itemId = (long)(iconData.Data);
            // Press schedules a delayed tip, which release cancels through StopShowItemTip.
            Utils.DelayShowTip(itemId, icon.mBorder);
        }
    }

    //------------------------------------------------------------------------------
    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    //------------------------------------------------------------------------------
    private Icon GetItem()
    {
        GameObject ng = NGUITools.AddChild(table.gameObject, rewardItemPrefab.gameObject);
        Icon item = ng.GetComponent<Icon>();
        items.Add(item);
        NGUITools.SetActive(ng, true);
        return item;
    }

    public void OnClaimClickHandler()
    {
        // Claiming grants nothing here; it closes the popup and runs the callback.
        OnCloseHandler();
    }
}

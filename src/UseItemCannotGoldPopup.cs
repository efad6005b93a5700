/*
 * Shows an item the player needs a set amount of, listing the owned count against the needed
 * count. The single action button opens the in-app purchase store when the player is short, or
 * uses the items otherwise. A use result goes to the caller's callback before the popup closes.
 */
using System;
using UI;
using UnityEngine;

public class UseItemCannotGoldPopup : Popup
{
    /// <summary>
    /// needvalue is both the count shown as needed and the amount used; param is passed through to
    /// the item use.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public string titleText;
        public string contentText;
        public string btnText;
        public int needvalue;
        public System.Collections.Hashtable param;

        public ItemStaticInfo itemStaticInfo;
        public Action<bool, object> callback;
    }

    public UILabel titleLabel;
    public UILabel itemNameLabel;
    public UILabel itemDescLabel;
    public UITexture itemIconTexture;
    public UITexture backgroud;
    public Transform border;
    public UIButton actionBtn;
    public UILabel ownedValueLabel;
    public UILabel actionBtnLabel;

    private Parameter m_Parameter;
    private ItemStaticInfo itemStaticInfo;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
        itemStaticInfo = m_Parameter.itemStaticInfo;
        UpdateUI();
    }

    /// <summary>
    /// Press starts a delayed tip for the item beside border and release stops it; a click shows
    /// the tip at once.
    /// </summary>
    public void OnItemPress()
    {
        Utils.DelayShowTip(itemStaticInfo.internalId, border, 0, 0, 0);
    }

    public void OnItemRelese()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        Utils.ShowItemTip(itemStaticInfo.internalId, border, 0, 0, 0);
    }

    private void UpdateUI()
    {
        titleLabel.text = m_Parameter.titleText;
        actionBtnLabel.text = m_Parameter.btnText;

        itemNameLabel.text = itemStaticInfo.LocName;
        Utils.SetItemBackground(backgroud, itemStaticInfo.internalId);
        Utils.SetItemName(itemNameLabel, itemStaticInfo.internalId);
        itemDescLabel.text = m_Parameter.contentText;

        long ownedCount = ItemBag.Instance.GetItemCount(itemStaticInfo.internalId);

        // Owned below needed is red, otherwise green. Example: owned 2 and need 5 gives
        // [FF0000FF]2[-]/5, and the button opens the store.
        string color = ownedCount < m_Parameter.needvalue ? "[FF0000FF]" : "[00FF00FF]";
        ownedValueLabel.text = color + ownedCount + "[-]/" + m_Parameter.needvalue;

        BuilderFactory.Instance.HandyBuild(itemIconTexture, m_Parameter.itemStaticInfo.ImagePath, null, true);

        if (ownedCount < m_Parameter.needvalue)
        {
            actionBtn.onClick.Clear();
            actionBtn.onClick.Add(new EventDelegate(OnIAPBtnPressed));
        }
        else
        {
            actionBtn.onClick.Clear();
            actionBtn.onClick.Add(new EventDelegate(OnUseBtnPressed));
        }
    }

    public void OnIAPBtnPressed()
    {
        OpenIAPStore();
    }

    /// <summary>
    /// Closes every popup, not just this one, records the click against the item ID when the item
    /// is known, then opens the store.
    /// </summary>
    public void OpenIAPStore()
    {
        UIManager.inst.CloseAllPopup();

        if (itemStaticInfo != null)
        {
            OperationTrace.TraceClick(string.Format("GetMore_{0}", itemStaticInfo.ID));
        }

        Utils.ShowIAPStore();
    }

    public void OnUseBtnPressed()
    {
        ItemBag.Instance.UseItem(itemStaticInfo.ID, m_Parameter.param, (ret, data) => { OnUse(ret, data); }, m_Parameter.needvalue);
    }

    /// <summary>
    /// The use result is forwarded to the caller, then the popup closes whatever the result.
    /// </summary>
    public void OnUse(bool ret, object data)
    {
        if (m_Parameter.callback != null)
        {
            m_Parameter.callback(ret, data);
        }
        OnCloseButtonClick();
    }

    /// <summary>
    /// Releases the icon texture built in UpdateUI and drops the button handler before closing.
    /// </summary>
    public void OnCloseButtonClick()
    {
        BuilderFactory.Instance.Release(itemIconTexture);
        actionBtn.onClick.Clear();
        UIManager.inst.ClosePopup(ID);
    }
}

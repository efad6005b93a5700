/*
 * Shows a one-item offer: the tip text and an icon for the given item id and count, with agree and
 * disagree buttons. OnShow reads the Parameter and wires both buttons, and OnHide clears the
 * parameter and both click handlers, so the buttons act only while the popup is shown. Agreeing
 * with a handler set plays the reward-collection animation for the item before calling the
 * handler, and either button then closes the popup.
 */
using System;
using UI;
using UnityEngine;

public class HeroCardAnnouncePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public string tip;
        public long itemId;
        public long itemCount;
        public Action OnAgreeHandler;
    }

    public ItemIconRenderer itemReward;

    public UILabel desc;

    public UIButton buttonAgree;
    public UIButton buttonDisagree;

    private Parameter _param;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The as-cast yields null for any other parameter type, and the next lines dereference it,
        // so callers must pass this class's Parameter.
        _param = orgParam as Parameter;

        long itemId = _param.itemId;
        long itemNum = _param.itemCount;
        desc.text = _param.tip;

        itemReward.SetData(itemId, string.Empty, false, (int)itemNum);
        UIEventListener.Get(buttonAgree.gameObject).onClick = OnAgree;
        UIEventListener.Get(buttonDisagree.gameObject).onClick = OnDisagree;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        _param = null;
        UIEventListener.Get(buttonAgree.gameObject).onClick = null;
        UIEventListener.Get(buttonDisagree.gameObject).onClick = null;
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    void OnAgree(GameObject go)
    {
        // Without a handler the popup just closes, with no animation.
        if (_param.OnAgreeHandler != null)
        {
            RewardsCollectionAnimator.Instance.Clear();
            var itemInfo = ConfigManager.inst.DB_Items.GetItem((int)_param.itemId);
            ItemRewardInfo.Data data = new ItemRewardInfo.Data();
            data.count = _param.itemCount;
            data.icon = itemInfo.ImagePath;
            RewardsCollectionAnimator.Instance.items.Add(data);
            RewardsCollectionAnimator.Instance.CollectResource(false);
            RewardsCollectionAnimator.Instance.CollectItems(false);
            _param.OnAgreeHandler();
        }

        OnCloseClick();
    }

    void OnDisagree(GameObject go)
    {
        OnCloseClick();
    }
}

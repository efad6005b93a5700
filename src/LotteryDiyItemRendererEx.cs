/*
 * Drives one lottery card. SetData fixes the card's reward, area and index and draws its face.
 * OnClick either shows tips for an open card or sends the open request. OnOpenCallback decodes the
 * reply and turns the card face up, and _requesting blocks further taps between the request and
 * the reply.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One face-down card of the DIY lottery board. Tapping a closed card spends the lottery props of
/// the next step and opens it ("casino:open"); the revealed reward is reported through
/// onLotteryCardPicked (item, amount, bonus props). A tap that cannot open anything reports
/// onLotteryCardTouched; pressing an open card shows its tips.
/// </summary>
public class LotteryDiyItemRendererEx : MonoBehaviour
{
    public UITexture icon;
    public UILabel count;
    public GameObject cardBack;
    public GameObject cardFront;
    public UILabel propsTips;

    public Action onLotteryCardTouched;
    public Action<long, long, long> onLotteryCardPicked;
    public Action<LotteryDiyBaseData.RewardData, LotteryDiyPayload.LotteryArea, Vector3> onItemTipsDisplay;

    private LotteryDiyBaseData.RewardData _rewardData;
    private LotteryDiyPayload.LotteryArea _lotteryArea;
    private int _index;
    private bool _requesting;
    /// <summary>
    /// Starts true. While the owner holds it false, taps on closed cards only report
    /// onLotteryCardTouched and send nothing.
    /// </summary>
    private bool _specialShowFinished = true;

    public bool SpecialShowFinished
    {
        get { return _specialShowFinished; }
        set { _specialShowFinished = value; }
    }

    public LotteryDiyBaseData.RewardData RewardData
    {
        get { return _rewardData; }
    }

    public void SetData(LotteryDiyBaseData.RewardData rewardData, LotteryDiyPayload.LotteryArea lotteryArea, int index, bool animate)
    {
        _rewardData = rewardData;
        _lotteryArea = lotteryArea;
        _index = index;
        // The front shows only when the card has reward data marked open; a card with no data
        // shows its back.
        ShowFace(rewardData != null && rewardData.isOpen);
        UpdatePropsTips(LotteryDiyPayload.Instance.NeedPropsCount2Play);
    }

    private void ShowFace(bool open)
    {
        if (cardBack != null)
            cardBack.SetActive(!open);
        if (cardFront != null)
            cardFront.SetActive(open);
        if (open && _rewardData != null)
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(_rewardData.itemId);
            if (icon != null && info != null)
                BuilderFactory.Instance.HandyBuild(icon, info.ImagePath, null, true, false);
            if (count != null)
                count.text = "X" + Utils.FormatThousands(_rewardData.number.ToString());
        }
    }

    /// <summary>
    /// Closed cards show the props the next opening costs.
    /// </summary>
    public void UpdatePropsTips(int propsCountRequired)
    {
        if (propsTips == null)
            return;
        bool open = _rewardData != null && _rewardData.isOpen;
        // The tips are hidden on open cards and when the required count is zero or less. The text
        // is set either way.
        propsTips.gameObject.SetActive(!open && propsCountRequired > 0);
        propsTips.text = "X" + propsCountRequired;
    }

    public void OnClick()
    {
        // A tap while a request is still out is ignored, so one card cannot send two open
        // requests.
        if (_requesting)
            return;
        if (_rewardData != null && _rewardData.isOpen)
        {
            if (onItemTipsDisplay != null)
                onItemTipsDisplay(_rewardData, _lotteryArea, transform.localPosition);
            return;
        }
        LotteryDiyBaseData data = LotteryDiyPayload.Instance.LotteryData;
        int required = LotteryDiyPayload.Instance.NeedPropsCount2Play;
        // onLotteryCardTouched is reported in both cases. The shortage toast shows only when props
        // are too few, for example 2 held against 3 required.
        if (!_specialShowFinished || data.SpendItemCount < required)
        {
            if (onLotteryCardTouched != null)
                onLotteryCardTouched();
            if (data.SpendItemCount < required)
                UI.UIManager.inst.toast.Show(Utils.XLAT("toast_event_lucky_draw_insufficient_items"), null, 3f, true);
            return;
        }

        _requesting = true;
        Hashtable postData = new Hashtable();
        postData["index"] = _index;
        MessageHub.inst.GetPortByAction("casino:open").SendRequest(postData, OnOpenCallback, true);
    }

    /// <summary>
    /// Reply: the lottery state (decoded into the payload's data) with "item_id", "number" of the
    /// revealed reward and "props_number" of bonus props.
    /// </summary>
    private void OnOpenCallback(bool ret, object data)
    {
        // The flag is cleared before any other check, so a failed or empty reply lets the card be
        // tapped again.
        _requesting = false;
        // this == null is Unity's test for a destroyed object, so a card removed before the reply
        // arrives does nothing.
        if (!ret || this == null)
            return;
        Hashtable table = data as Hashtable;
        if (table == null)
            return;
        LotteryDiyPayload.Instance.LotteryData.Decode(table);

        long itemId = 0;
        long number = 0;
        long props = 0;
        DB.DatabaseTools.UpdateData(table, "item_id", ref itemId);
        DB.DatabaseTools.UpdateData(table, "number", ref number);
        DB.DatabaseTools.UpdateData(table, "props_number", ref props);

        // The decoded data's entry for this index is preferred; only when there is none is a
        // reward built from the reply's own values.
        LotteryDiyBaseData.RewardData opened = LotteryDiyPayload.Instance.LotteryData.GetRewardDataByIndex(_index);
        if (opened != null)
            _rewardData = opened;
        else
            _rewardData = new LotteryDiyBaseData.RewardData(0, itemId, number, -1, true);
        _rewardData.isOpen = true;
        ShowFace(true);

        if (onLotteryCardPicked != null)
            onLotteryCardPicked(itemId != 0 ? itemId : _rewardData.itemId, number != 0 ? number : _rewardData.number, props);
    }
}

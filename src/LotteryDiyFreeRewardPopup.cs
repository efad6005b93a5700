/*
 * Shows progress toward the two free lottery rewards, read from the shared LotteryDiyPayload data,
 * and sends claims for them. After a successful claim, the reply is decoded back into that shared
 * data, the collect effect plays, the popup redraws and the caller's handler runs, in that order.
 */
using System;
using System.Collections;
using UI;

/// <summary>
/// The DIY lottery's free props: those earned by gold spent (per step of gold) and the daily one
/// earned by the daily score. Each is claimed with "casino:claim" (type 0 gold, 1 daily); after a
/// claim the caller's freeClaimedHandler refreshes its screen.
/// </summary>
public class LotteryDiyFreeRewardPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public Action freeClaimedHandler;
    }

    public const int CLAIM_GOLD = 0;
    public const int CLAIM_DAILY = 1;

    public UILabel goldDescription;
    public UILabel goldCount;
    public UIButton goldClaimButton;
    public UILabel dailyDescription;
    public UILabel dailyCount;
    public UIButton dailyClaimButton;

    private Parameter _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    private void UpdateUI()
    {
        LotteryDiyBaseData data = LotteryDiyPayload.Instance.LotteryData;
        if (goldDescription != null)
            goldDescription.text = Utils.XLAT("event_lucky_draw_free_gold_description", "0", data.GetItemGold.ToString(), "1", data.GetItemGoldNumber.ToString());
        if (goldCount != null)
            goldCount.text = string.Format("{0}/{1}", data.CurrentGold % Math.Max(1, data.GetItemGold), data.GetItemGold);
        if (goldClaimButton != null)
            goldClaimButton.isEnabled = data.RemainedGoldClaim > 0;

        bool dailyReached = data.CurrentDailyScore >= data.GetItemDailyScore;
        if (dailyDescription != null)
            dailyDescription.text = Utils.XLAT("event_lucky_draw_free_daily_description", "0", data.GetItemDailyScore.ToString(), "1", data.GetItemDailyNumber.ToString());
        if (dailyCount != null)
            dailyCount.text = string.Format("{0}/{1}", Math.Min(data.CurrentDailyScore, data.GetItemDailyScore), data.GetItemDailyScore);
        if (dailyClaimButton != null)
            dailyClaimButton.isEnabled = dailyReached && !data.DailyIsClaim;
    }

    public void OnGoldClaimPressed()
    {
        Claim(CLAIM_GOLD);
    }

    public void OnDailyClaimPressed()
    {
        Claim(CLAIM_DAILY);
    }

    private void Claim(int type)
    {
        Hashtable postData = new Hashtable();
        postData["type"] = type;
        MessageHub.inst.GetPortByAction("casino:claim").SendRequest(postData, (ret, data) =>
        {
            // On a failed request nothing is decoded, redrawn or reported to the caller.
            if (!ret)
                return;
            LotteryDiyPayload.Instance.LotteryData.Decode(data as Hashtable);
            long spendItem = LotteryDiyPayload.Instance.LotteryData.SpendItem;
            long number = type == CLAIM_GOLD ? LotteryDiyPayload.Instance.LotteryData.GetItemGoldNumber : LotteryDiyPayload.Instance.LotteryData.GetItemDailyNumber;
            // The effect plays only when the decoded data names a spend item and the claimed type
            // grants a positive number. The number is cast to int for the effect.
            if (spendItem > 0 && number > 0)
                DicePayload.Instance.ShowCollectEffect(spendItem, (int)number);
            if (this != null)
                UpdateUI();
            if (_param != null && _param.freeClaimedHandler != null)
                _param.freeClaimedHandler();
        }, true);
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}

/*
 * Shows one row of the alliance trade-help request list and handles its buttons. SetDetails saves
 * the request's job id, requester uid, location and counts, then fills the labels and resource
 * sprite. A row for the local player's own request shows Cancel and a countdown. Any other
 * player's row shows Send instead. Send opens a popup whose tax and capacity come from the highest
 * marketplace level. Cancel and an expired countdown both ask AllianceTradeDlg to refresh its
 * requests.
 */
using System;
using UI;
using UnityEngine;

public class AllianceTradeRequestItem : MonoBehaviour
{
    public UITexture mPlayerIcon;
    public UILabel mPlayerName;
    public UILabel mPowerAmount;
    public UISprite mNeedIcon;
    public GameObject mSendBtn;
    public GameObject mCancelBtn;
    public UILabel mTimeLeft;
    public UILabel mCount;
    /// <summary>
    /// Set from timeLeft in SetDetails and counted down in Update, but only for the local player's
    /// own request.
    /// </summary>
    private double _secondsLeft;
    private Coordinate _loc;
    private long _jobID;
    private long _uid;
    private long _receiveCount;
    private long _requestCount;

    public void SetDetails(long jobID, long UID, string playerName, string portrait, string customIconUrl, long lordTitleId, int power, 
                           CityManager.ResourceTypes resType, double timeLeft, Coordinate loc, long receiveCount, long requestCount)
    {
        _jobID = jobID;
        _uid = UID;
        _loc = loc;
        _receiveCount = receiveCount;
        _requestCount = requestCount;
        _secondsLeft = timeLeft;
        CustomIconLoader.Instance.requestCustomIcon(mPlayerIcon, portrait, customIconUrl);
        LordTitlePayload.Instance.ApplyUserAvator(this.mPlayerIcon, lordTitleId);

        mPlayerName.text = playerName;
        mPowerAmount.text = Utils.FormatThousands(power.ToString());
        mCount.text = string.Format("{0}/{1}",  Utils.FormatThousands(_receiveCount.ToString()),  Utils.FormatThousands(_requestCount.ToString()));
        // A resource type with no case here leaves the sprite name unchanged from before.
        switch (resType)
        {
            case CityManager.ResourceTypes.FOOD:
                mNeedIcon.spriteName = "food_icon";
                break;
            case CityManager.ResourceTypes.WOOD:
                mNeedIcon.spriteName = "wood_icon";
                break;
            case CityManager.ResourceTypes.SILVER:
                mNeedIcon.spriteName = "silver_icon";
                break;
            case CityManager.ResourceTypes.ORE:
                mNeedIcon.spriteName = "ore_icon";
                break;
        }

        // Update checks the same uid, so only this branch's timer label is ever ticked.
        if (UID == PlayerData.inst.uid)
        {
            mSendBtn.SetActive(false);
            mCancelBtn.SetActive(true);
            mTimeLeft.gameObject.SetActive(true);
        }
        else
        {
            mSendBtn.SetActive(true);
            mCancelBtn.SetActive(false);
            mTimeLeft.gameObject.SetActive(false);
        }
    }

    public void OnSendBtnPressed()
    {
        var marketLevel = CityManager.inst.GetHighestBuildingLevelFor("marketplace");

        // A level below 1, such as 0, is looked up as level 1 so the building config query uses a
        // positive level.
        if(marketLevel < 1)
            marketLevel = 1;

        var building = ConfigManager.inst.DB_Building.GetData("marketplace", marketLevel);

        AllianceSendResources.Parameter p = new AllianceSendResources.Parameter();

        p.Uid = _uid;
        // The benefit calculation starts from a base of 0, and the result is rounded to two
        // decimals, so 0.12345 becomes 0.12.
        float tradetax = ConfigManager.inst.DB_BenefitCalc.GetFinalData(0f, "calc_tradetax");
        p.TaxPercent = Math.Round(tradetax, 2);
        // Benefit_Value_1 of the marketplace row is cut to an int and used as the base for the
        // trade capacity calculation.
        p.MaxResourceLoad = ConfigManager.inst.DB_BenefitCalc.GetFinalData((int)building.Benefit_Value_1, "calc_trade_capacity");
        p.TargetLocation = _loc;

        UIManager.inst.OpenPopup("AllianceSendTradePopup", p);
    }

    public void OnCancelBtnPressed()
    {
        // The server gets the saved uid and job id, and CancelCallback refreshes the list whatever
        // ret reports.
        MessageHub.inst.GetPortByAction("Alliance:cancelTradeHelp").SendRequest(Utils.Hash("uid", _uid, "job_id", _jobID), CancelCallback);
    }

    private void CancelCallback(bool ret, object data)
    {
        Utils.FindClass<AllianceTradeDlg>().RefreshRequests();
    }

    private void Update()
    {
        if (_uid == PlayerData.inst.uid)
        {
            // The frame time is subtracted before the comparison, so the label shows only positive
            // remaining time, and the list is refreshed once it reaches zero.
            if ((_secondsLeft -= Time.deltaTime) > 0)
            {
                mTimeLeft.text = Utils.ConvertSecsToString(_secondsLeft);
            }
            else
            {
                Utils.FindClass<AllianceTradeDlg>().RefreshRequests();
            }
        }
    }
}

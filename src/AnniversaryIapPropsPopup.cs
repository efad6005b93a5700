/*
 * Shows the anniversary token top-up panel: the configured gold-per-token rule, the player's total
 * topped-up gold, tokens already claimed and tokens waiting. When tokens are waiting, the claim
 * button sends a claim request, then refreshes, plays the collect effect and calls the optional
 * handler from the Parameter. Otherwise the top-up button only closes the popup.
 */
using System;
using System.Collections.Generic;

public class AnniversaryIapPropsPopup : UI.Popup
{
	public UILabel freeRewardHint;

	public UILabel totalTopupGoldAmount;

	public UILabel collectedItemCount;

	public UILabel remainedItemCount;

	public UIButton topupButton;

	public UIButton topupClaimButton;

	public UITexture freeRewardTexture;

	private long _remainedClaim;

	private Action _freeClaimedHandler;

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		AnniversaryIapPropsPopup.Parameter parameter = orgParam as AnniversaryIapPropsPopup.Parameter;
		if (parameter != null)
		{
			this._freeClaimedHandler = parameter.freeClaimedHandler;
		}
		this.UpdateUI();
	}

	public void OnCloseBtnPressed()
	{
		UI.UIManager.inst.ClosePopup(this.ID, null);
	}

	public void OnTopupBtnPressed()
	{
		this.OnCloseBtnPressed();
	}

	public void OnTopupClaimBtnPressed()
	{
		this.CollectReward();
	}

	private void CollectReward()
	{
		// Read before the request, because the successful response is decoded before this callback
		// runs and can change the count shown in the collect effect.
		long propsCount = AnniversaryIapPayload.Instance.AnnvIapData.CanReceivePropsNum;
		AnniversaryIapPayload.Instance.AnnvClaimProps(delegate(bool ret, object data)
		{
			if (ret)
			{
				this.UpdateUI();
				DicePayload.Instance.ShowCollectEffect(AnniversaryIapPayload.Instance.NeedPropsId, (int)propsCount);
				if (this._freeClaimedHandler != null)
				{
					this._freeClaimedHandler();
				}
			}
		});
	}

	private void UpdateUI()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		int topupGoldNumber = AnniversaryIapPayload.Instance.TopupGoldNumber;
		int topupGoldReturnNumber = AnniversaryIapPayload.Instance.TopupGoldReturnNumber;
		dictionary.Add("0", topupGoldNumber.ToString());
		dictionary.Add("1", topupGoldReturnNumber.ToString());
		this.freeRewardHint.text = I2.Loc.ScriptLocalization.GetWithPara("event_topup_gold_item_tip", dictionary, true);
		dictionary.Clear();
		dictionary.Add("0", Utils.FormatThousands(AnniversaryIapPayload.Instance.AnnvIapData.PayGoldNum.ToString()));
		this.totalTopupGoldAmount.text = I2.Loc.ScriptLocalization.GetWithPara("event_lucky_draw_gold_topup_num", dictionary, true);
		dictionary.Clear();
		dictionary.Add("0", AnniversaryIapPayload.Instance.AnnvIapData.HaveReceivedPropsNum.ToString());
		this.collectedItemCount.text = I2.Loc.ScriptLocalization.GetWithPara("event_lucky_draw_draws_taken", dictionary, true);
		this._remainedClaim = AnniversaryIapPayload.Instance.AnnvIapData.CanReceivePropsNum;
		dictionary.Clear();
		// Negative counts are shown as 0.
		dictionary.Add("0", ((this._remainedClaim <= 0L) ? 0L : this._remainedClaim).ToString());
		this.remainedItemCount.text = I2.Loc.ScriptLocalization.GetWithPara("event_lucky_draw_draws_remaining", dictionary, true);
		// Exactly one of the two buttons is active: claim while tokens wait, top-up otherwise.
		if (this._remainedClaim > 0L)
		{
			NGUITools.SetActive(this.topupButton.gameObject, false);
			NGUITools.SetActive(this.topupClaimButton.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(this.topupButton.gameObject, true);
			NGUITools.SetActive(this.topupClaimButton.gameObject, false);
		}
		BuilderFactory.Instance.HandyBuild(this.freeRewardTexture, AnniversaryIapPayload.Instance.PropsImagePath, null, true, false, string.Empty);
	}

	public class Parameter : UI.Popup.PopupParameter
	{
		public Action freeClaimedHandler;
	}
}

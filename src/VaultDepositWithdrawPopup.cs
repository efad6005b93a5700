/*
 * Lets the player deposit gold into one vault slot, looked up by slotId in the treasury config, or
 * withdraw from it. The amount can be picked with a slider, with plus and minus buttons that tween
 * the slider through a ProgressBarTweenProxy, or with a text input. Slider values 0 to 1 map
 * linearly onto minGoldAmount to maxGoldAmount. OnShow reads the config, sets the bounds,
 * subscribes to the per-second tick, to user and treasury updates and to the slider's drag end,
 * and then draws; OnHide unsubscribes. UpdateUI picks the visible sections from the player's
 * single TreasuryData.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DB;
using UI;

public class VaultDepositWithdrawPopup : Popup
{
	public class Parameter : Popup.PopupParameter
	{
		public long slotId;
	}
	public GameObject progressRootNode;
	public GameObject depositRootNode;
	public GameObject cantDepositRootNode;
	public GameObject withdrawRootNode;
	public GameObject oneButtonRootNode;
	public GameObject twoButtonRootNode;

	public UILabel titleText;
	public UILabel durationText;
	public UILabel interestText;

	public UILabel depositMinDesc;
	public UILabel depositMaxDesc;
	public UILabel depositMinAmount;
	public UILabel depositMaxAmount;

	public UIProgressBar progressSlider;
	public UILabel progressValue;

	public UIProgressBar depositProgressSlider;
	public UILabel depositValueText;
	public UILabel withdrawButtonText;
	public UIButton depositButton;

	public UIInput depositGoldAmount;
	public UILabel depositGoldAmountText;

	private long slotId;
	private int maxGoldAmount;
	private int minGoldAmount;
	private int pickedGoldAmount;

	private TreasuryInfo treasuryInfo;

	private ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();

	private bool autoFix = true;

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);

		Parameter param = orgParam as Parameter;
		if (param != null)
		{
			slotId = param.slotId;
		}

		treasuryInfo = ConfigManager.inst.DB_Treasury.Get(slotId);
		if (treasuryInfo == null)
		{
			return;
		}

		// The upper bound is the smaller of the slot maximum and the gold on hand. For example, a
		// 1000–5000 slot with 3000 gold gives min 1000, max 3000 and a tween range of 2000. With
		// gold under the minimum, the range goes negative.
		maxGoldAmount = (int)Mathf.Min(treasuryInfo.maxGoldCount, PlayerData.inst.userData.currency.gold);
		minGoldAmount = (int)treasuryInfo.minGoldCount;
		proxy.MaxSize = maxGoldAmount - minGoldAmount;

		depositProgressSlider.value = 0;
		// The pick starts at the slot minimum, or at all the player's gold when that is less.
		pickedGoldAmount = (int)Mathf.Min(treasuryInfo.minGoldCount, PlayerData.inst.userData.currency.gold);

		// Handlers added here are removed in OnHide, so each OnShow must be paired with an OnHide.
		AddEventHandler();
		UpdateUI();
	}

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        StopCoroutine(VaultFunHelper.Instance.BreathingEffect(progressSlider));
    }

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnWithdrawBtnPressed()
	{
        TreasuryData treasuryData = DBManager.inst.DB_Treasury.GetTreasuryData();
        if (treasuryData == null)
        {
            return;
        }

        // Acts only when the active deposit sits in this slot. Before EndTime it asks the player
        // to confirm withdrawing without interest; afterwards it draws the gold straight away.
        if (treasuryData.SlotId != 0 && treasuryData.SlotId == slotId)
        {
            long time = treasuryData.EndTime - NetServerTime.inst.ServerTimestamp;
            if (time > 0)
            {
                UIManager.inst.OpenPopup("Vault/VaultConfirmationPopup", new VaultConfirmationPopup.Parameter()
                {
                    confirmType = VaultConfirmationPopup.ConfirmType.TO_WITHDRAW_WITHOUT_INTEREST
                });
            }
            else
            {
                VaultFunHelper.Instance.DrawGold();
            }
        }
	}

	public void OnEarnBtnPressed()
	{
		OperationTrace.TraceClickGetMoreButton(this.name);
		Utils.ShowIAPStore();
		OnCloseBtnPressed();
	}

	public void OnDepositBtnPressed()
	{
        if (treasuryInfo == null)
        {
            return;
        }

		// Gold below the slot minimum leads to the earn prompt, and a typed pick below it sends
		// nothing, instead of a deposit request.
		if (!isCurrencyEnough())
		{
			UIManager.inst.OpenPopup("Vault/VaultConfirmationPopup", new VaultConfirmationPopup.Parameter()
			{
				confirmType = VaultConfirmationPopup.ConfirmType.TO_EARN
			});
		}
		else if (this.pickedGoldAmount >= minGoldAmount)
		{
			VaultFunHelper.Instance.SaveGold(slotId, this.pickedGoldAmount);
		}
	}

	/// <summary>
	/// Runs on the local player's user-data update, recomputing the bounds from the new gold total
	/// and resetting the pick to the minimum.
	/// </summary>
	private void ShowDefaultContent()
	{
        if (treasuryInfo == null)
        {
            return;
        }

		maxGoldAmount = (int)Mathf.Min(treasuryInfo.maxGoldCount, PlayerData.inst.userData.currency.gold);
		minGoldAmount = (int)treasuryInfo.minGoldCount;
		proxy.MaxSize = maxGoldAmount - minGoldAmount;

		pickedGoldAmount = (int)Mathf.Min(minGoldAmount, PlayerData.inst.userData.currency.gold);
		UpdateUI();
	}

	private void ClearStatus()
	{
		NGUITools.SetActive(progressRootNode, false);
		NGUITools.SetActive(depositRootNode, false);
		NGUITools.SetActive(cantDepositRootNode, false);
		NGUITools.SetActive(withdrawRootNode, false);
		NGUITools.SetActive(oneButtonRootNode, false);
		NGUITools.SetActive(twoButtonRootNode, false);
	}

	/// <summary>
	/// Called every second and on treasury changes. ClearStatus first hides all six roots, so each
	/// branch only turns on what it shows.
	/// </summary>
	private void UpdateUI()
	{
		ClearStatus();

		TreasuryData treasuryData = DBManager.inst.DB_Treasury.GetTreasuryData();
		if (treasuryData == null || treasuryInfo == null)
		{
			return;
		}

		if (treasuryData.SlotId != 0)
		{
			if (treasuryData.SlotId == slotId)
			{
				// Example: start 1000, end 1600 and server time 1150 give a total of 600, 450 left
				// and 150 elapsed, so the bar sits at 0.25.
				long timeTotal = treasuryData.EndTime - treasuryData.StartTime;
				long timeLeft = treasuryData.EndTime - NetServerTime.inst.ServerTimestamp;
				long timeElapsed = NetServerTime.inst.ServerTimestamp - treasuryData.StartTime;

				if (timeTotal > 0 && timeLeft > 0)
				{
					progressSlider.value = timeElapsed * 1.0f / timeTotal;
					progressValue.text = Utils.FormatTime(timeLeft, true, false, true);
					withdrawButtonText.text = Utils.XLAT("vault_withdraw_early_button");
					NGUITools.SetActive(progressRootNode, true);
				}
				else
				{
					withdrawButtonText.text = Utils.XLAT("vault_withdraw_button");
					NGUITools.SetActive(withdrawRootNode, true);
				}

				depositMinDesc.text = Utils.XLAT("vault_current_investment_amount");
				depositMaxDesc.text = Utils.XLAT("vault_expected_withdrawal_amount");
				SetNumericText(depositMinAmount, "id_num_gold", treasuryData.GoldCount.ToString());
				// The expected payout is the deposit times one plus the interest rate, rounded;
				// 1000 gold at 0.05 shows 1050.
				SetNumericText(depositMaxAmount, "id_num_gold", Mathf.RoundToInt(treasuryData.GoldCount * ( 1 + treasuryInfo.interests)).ToString());
				NGUITools.SetActive(oneButtonRootNode, true);
            }
            else
            {
                depositMinDesc.text = Utils.XLAT("vault_deposit_min");
                depositMaxDesc.text = Utils.XLAT("vault_deposit_max");
                SetNumericText(depositMinAmount, "id_num_gold", treasuryInfo.minGoldCount.ToString());
                SetNumericText(depositMaxAmount, "id_num_gold", treasuryInfo.maxGoldCount.ToString());

				// Another slot holds the active deposit, so this slot shows its limits with
				// depositing turned off.
				depositButton.isEnabled = false;
				NGUITools.SetActive(cantDepositRootNode, true);
                NGUITools.SetActive(twoButtonRootNode, true);
            }
		}
		else
		{
			depositMinDesc.text = Utils.XLAT("vault_deposit_min");
			depositMaxDesc.text = Utils.XLAT("vault_deposit_max");
			SetNumericText(depositMinAmount, "id_num_gold", treasuryInfo.minGoldCount.ToString());
			SetNumericText(depositMaxAmount, "id_num_gold", treasuryInfo.maxGoldCount.ToString());	

			// The button is disabled only at zero gold. With some gold under the minimum it stays
			// enabled, and a press opens the earn prompt.
			if (!isCurrencyEnough() && PlayerData.inst.userData.currency.gold == 0)
			{
				depositButton.isEnabled = false;
			}
			else
			{
				depositButton.isEnabled = true;
			}
			NGUITools.SetActive(depositRootNode, true);
			NGUITools.SetActive(twoButtonRootNode, true);
		}

		UpdatePanelContent();
		UpdateSliderContent();
	}

	private void SetNumericText(UILabel label, string key, string value)
	{
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("1", Utils.FormatThousands(value));
		label.text = ScriptLocalization.GetWithPara(key, para);
	}

	private void UpdatePanelContent()
	{
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("1", treasuryInfo.duration.ToString());

		// A duration above 1 picks the plural keys; 1 or less uses the singular ones.
		if (treasuryInfo.duration > 1)
		{
			titleText.text = ScriptLocalization.GetWithPara("vault_deposit_duration_plural", para);
			durationText.text = ScriptLocalization.GetWithPara("id_num_days", para);
		}
		else
		{
			titleText.text = ScriptLocalization.GetWithPara("vault_deposit_duration", para);
			durationText.text = ScriptLocalization.GetWithPara("id_num_day", para);
		}
		
		// interests is a fraction, so 0.05 shows as 5%.
		interestText.text = treasuryInfo.interests * 100 + "%";
	}

	private void OnSecondEventHandler(int time)
	{
		UpdateUI();
	}

	private void OnTreasuryDataUpdated(TreasuryData treasuryData)
	{
		UpdateUI();
	}

	private void OnUserDataUpdate(long uid)
	{
		if (uid == PlayerData.inst.uid)
		{
			ShowDefaultContent();
		}
	}

	private void OnSliderDragFinish()
	{
		if (!isCurrencyEnough())
		{
			OnEarnBtnPressed();
			return;
		}

		// Maps the slider's 0 to 1 onto the gold range; with min 1000, max 3000 and value 0.4 this
		// gives 1800.
		int result = Mathf.RoundToInt((maxGoldAmount - minGoldAmount) * depositProgressSlider.value + minGoldAmount);
		if (result != pickedGoldAmount)
		{
			pickedGoldAmount = result;
			pickedGoldAmount = Mathf.Clamp(pickedGoldAmount, minGoldAmount, maxGoldAmount);
			UpdateSliderContent();
		}
	}

	private void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += OnSecondEventHandler;
		DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
		depositProgressSlider.onDragFinished += OnSliderDragFinish;
		DBManager.inst.DB_Treasury.onDataUpdate += OnTreasuryDataUpdated;
	}

	private void RemoveEventHandler()
	{
		// IsAvailable guards the unsubscription in case the Oscillator no longer exists when the
		// popup hides.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecondEventHandler;
		}
		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
		depositProgressSlider.onDragFinished -= OnSliderDragFinish;
		DBManager.inst.DB_Treasury.onDataUpdate -= OnTreasuryDataUpdated;
	}

	private void UpdateSliderContent()
	{
		this.depositGoldAmount.value = pickedGoldAmount.ToString();
		depositGoldAmountText.text = pickedGoldAmount.ToString();

		// With gold at or below the slot minimum there is nothing to choose above it, so the
		// slider is zeroed and disabled.
		if (PlayerData.inst.userData.currency.gold <= treasuryInfo.minGoldCount)
		{
			depositProgressSlider.value = 0;
			depositProgressSlider.enabled = false;
		}
		else
		{
			depositProgressSlider.enabled = true;
		}
	}

	private bool isCurrencyEnough()
	{
		// Gold equal to the minimum counts as enough.
		if (PlayerData.inst.userData.currency.gold < treasuryInfo.minGoldCount)
		{
			return false;
		}
		return true;
	}

	public void OnSliderValueChanged()
	{
		int result = Mathf.RoundToInt((maxGoldAmount - minGoldAmount) * depositProgressSlider.value + minGoldAmount);
		if (result != pickedGoldAmount)
		{
			int res = result;

			pickedGoldAmount = Mathf.Clamp(res, minGoldAmount, maxGoldAmount);

			// Writes back the position of the rounded, clamped amount so the slider and the amount
			// agree. For example, value 0.4003 gives 1800.6, which rounds to 1801, and the slider
			// moves to 0.4005.
			depositProgressSlider.value = (pickedGoldAmount - minGoldAmount) * 1.0f / (maxGoldAmount - minGoldAmount);

			UpdateSliderContent();
		}
	}

	public void OnSliderSubtractBtnDown()
	{
		if (!isCurrencyEnough())
		{
			OnEarnBtnPressed();
			return;
		}

		// At the slot minimum there is nothing to subtract.
		if (treasuryInfo != null && this.pickedGoldAmount == treasuryInfo.minGoldCount)
		{
			return;
		}

		// While the tween drives the slider, autoFix stays false so the input-change handler does
		// not write a slider position back mid-tween. The button-up handler restores it.
		autoFix = false;

		proxy.Slider = (depositProgressSlider);
        proxy.Play(-1);
	}

    public void OnSliderSubtractBtnUp()
    {
		// Mirrors the gold guard in the button-down handler; reaching the minimum still restores
		// autoFix and stops the tween.
		if (!isCurrencyEnough())
		{
			return;
		}

        autoFix = true;

        proxy.Stop();
		UpdateSliderContent();
    }

	public void OnSliderPlusBtnDown()
	{
		// There is no room above the minimum. The earn prompt opens only when gold is strictly
		// below it.
		if (PlayerData.inst.userData.currency.gold <= treasuryInfo.minGoldCount)
		{
			if (!isCurrencyEnough())
			{
				OnEarnBtnPressed();
			}
			return;
		}

		autoFix = false;

        proxy.Slider = (depositProgressSlider);
        proxy.Play(1);
	}

	public void OnSliderPlusBtnUp()
	{
		if (PlayerData.inst.userData.currency.gold <= treasuryInfo.minGoldCount)
		{
			return;
		}

        autoFix = true;

        proxy.Stop();
		UpdateSliderContent();
	}

	public void OnProgressSelectBtnPressed()
	{
		if (!isCurrencyEnough())
		{
			OnEarnBtnPressed();
		}
	}

	/// <summary>
	/// Parses the typed amount: non-numeric text gives 0 and an oversized number gives
	/// int.MaxValue, both then clamped to 0..max, so "99999999999" with max 3000 becomes 3000. The
	/// lower clamp is 0, not the slot minimum.
	/// </summary>
	public void OnDepositGoldAmountInputChange()
	{
		if (depositGoldAmount.isSelected)
		{
			if (!isCurrencyEnough())
			{
				OnEarnBtnPressed();
				depositGoldAmount.isSelected = false;
				return;
			}
		}

		int value = 0;

		try
		{
			value = System.Convert.ToInt32(depositGoldAmount.value);
		}
		catch (System.FormatException)
		{
			value = 0;
		}
		catch (System.OverflowException)
		{
			value = int.MaxValue;
		}
		finally
		{
			pickedGoldAmount = Mathf.Clamp(value, 0, maxGoldAmount);

			if (autoFix)
			{
				// Skipped while a plus or minus tween runs, since autoFix is false then.
				depositProgressSlider.value = (pickedGoldAmount - minGoldAmount) * 1.0f / (maxGoldAmount - minGoldAmount);
			}

			UpdateSliderContent();
		}
	}
}

/*
 * Draws one vault slot row and keeps it current. SetData stores the slot config, subscribes to the
 * per-second tick and draws; ClearData unsubscribes and resets initialized. UpdateUI hides every
 * state node, then shows at most one of them from the player's TreasuryData: depositing with
 * progress (plus its effect), ready to withdraw, unavailable, tap to unlock, or tap to deposit. A
 * press opens the unlock confirmation when VaultLockInfo marks the slot true, and the
 * deposit-withdraw popup otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;

public class VaultSlotItemRenderer : MonoBehaviour
{
	public UILabel dayDepositTime;
	public UILabel interestCount;
	public UITexture dayDepositTexture;
	public UIProgressBar depositingProgressSlider;
	public UILabel depositingProgressValue;
	public UILabel dayDepositValue;
	public GameObject depositingEffect;
	public GameObject tapToUnlockRootNode;
	public GameObject tapToDepositRootNode;
	public GameObject depositingRootNode;
	public GameObject cantDepositRootNode;
	public GameObject withdrawRootNode;
	
	TreasuryInfo treasuryInfo;
	bool initialized = false;

	public void SetData(TreasuryInfo treasuryInfo)
	{
		this.treasuryInfo = treasuryInfo;

		AddEventHandler();
		UpdateUI();
		// Set after the first UpdateUI so that call loads the duration icon.
		initialized = true;
	}

	private void UpdateUI()
	{
		if (treasuryInfo == null)
		{
			return;
		}

		NGUITools.SetActive(depositingEffect, false);
		NGUITools.SetActive(tapToUnlockRootNode, false);
		NGUITools.SetActive(tapToDepositRootNode, false);
		NGUITools.SetActive(depositingRootNode, false);
		NGUITools.SetActive(cantDepositRootNode, false);
		NGUITools.SetActive(withdrawRootNode, false);

		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("1", treasuryInfo.duration.ToString());

		TreasuryData treasuryData = DBManager.inst.DB_Treasury.GetTreasuryData();
		if (treasuryInfo.duration > 1)
		{
			dayDepositTime.text = ScriptLocalization.GetWithPara("vault_deposit_duration_plural", para);
		}
		else
		{
			dayDepositTime.text = ScriptLocalization.GetWithPara("vault_deposit_duration", para);
		}
		
		interestCount.text = treasuryInfo.interests * 100 + "%";
		dayDepositValue.text = treasuryInfo.duration.ToString();

		// UpdateUI runs every second, so the icon is built only on the first draw after SetData.
		if (!initialized)
		{
			BuilderFactory.Instance.HandyBuild(this.dayDepositTexture, "Texture/Vault/icon_vault_duration", null, true, false, string.Empty);
		}

		if (treasuryData == null)
		{
			return;
		}

		if (treasuryData.SlotId != 0)
		{
			if (treasuryData.SlotId == treasuryInfo.internalId)
			{
				long timeTotal = treasuryData.EndTime - treasuryData.StartTime;
				long timeLeft = treasuryData.EndTime - NetServerTime.inst.ServerTimestamp;
				long timeElapsed = NetServerTime.inst.ServerTimestamp - treasuryData.StartTime;

				// Example: start 1000, end 1600 and server time 1150 put the bar at 0.25 with 450
				// left. Once time is up, the withdraw node shows instead.
				if (timeTotal > 0 && timeLeft > 0)
				{
					depositingProgressSlider.value = timeElapsed * 1.0f / timeTotal;
					depositingProgressValue.text = Utils.FormatTime(timeLeft, true, false, true);
					NGUITools.SetActive(depositingEffect, true);
					NGUITools.SetActive(depositingRootNode, true);
				}
				else
				{
					NGUITools.SetActive(withdrawRootNode, true);
				}
			}
			else
			{
				// Another slot holds the deposit. A false entry shows the unavailable node; a true
				// one shows tap-to-unlock only for unlockType 1, and otherwise nothing.
				if (!treasuryData.VaultLockInfo[treasuryInfo.internalId])
				{
					NGUITools.SetActive(cantDepositRootNode, true);
				}
				else
				{
					if (treasuryInfo.unlockType == 1)
					{
						NGUITools.SetActive(tapToUnlockRootNode, true);
					}
				}
			}
		}
		else
		{
			// With no active deposit, false means tap to deposit and true means tap to unlock,
			// matching the press handler.
			if (!treasuryData.VaultLockInfo[treasuryInfo.internalId])
			{
				NGUITools.SetActive(tapToDepositRootNode, true);
			}
			else
			{
				NGUITools.SetActive(tapToUnlockRootNode, true);
			}
		}
	}

	public void OnVaultSlotPressed()
	{
		TreasuryData treasuryData = DBManager.inst.DB_Treasury.GetTreasuryData();
		if (treasuryData == null || treasuryInfo == null)
		{
			return;
		}
		
		if (treasuryData.VaultLockInfo[treasuryInfo.internalId])
		{
			UIManager.inst.OpenPopup("Vault/VaultConfirmationPopup", new VaultConfirmationPopup.Parameter()
			{
				slotId = treasuryInfo.internalId,
				confirmType = VaultConfirmationPopup.ConfirmType.TO_UNLOCK
			});
		}
		else
		{
			UIManager.inst.OpenPopup("Vault/VaultDepositWithdrawPopup", new VaultDepositWithdrawPopup.Parameter()
			{
				slotId = treasuryInfo.internalId
			});
		}
	}

	public void ClearData()
	{
		RemoveEventHandler();
		StopCoroutine(VaultFunHelper.Instance.BreathingEffect(depositingProgressSlider));
		// Resetting initialized makes the next SetData load the icon again.
		initialized = false;
	}

	void OnSecondEventHandler(int time)
	{
		UpdateUI();
	}

	void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += OnSecondEventHandler;
	}

	void RemoveEventHandler()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecondEventHandler;
		}
	}
}

/*
 * Shows one alliance rally entry. SetData stores a RallyInfoData, RefreshFromData fills the target
 * slot, labels and action buttons from it, and AddEventHandler subscribes to the Oscillator
 * secondEvent and to rally and march data changes. Each tick only calls Data.Refresh and redraws
 * progress. A change to this rally's id, or to any march, calls Data.Reset and rebuilds the whole
 * entry. Subscriptions end through Clear, or lazily on the first event after OnDestroy sets
 * IsDestroy; the button handlers act on Data's id and target fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;
using UI;
public class AllianceRallyInfo : MonoBehaviour
{
	public AllianceWar_TargetSlot slot;
	public UILabel leaderLabel;
	public UILabel leaderName;
	public UILabel numberLabel;
	public UILabel number;
	public UILabel troopsLabel;
	public UILabel troopsCount;
	public UILabel superRallyDesc;
	public UIButton reinforceBt;
	public UIButton disband;
	public UIButton callbackBt;//撤回


	long rally_id;
	public UIProgressBar progressBar;
	public UILabel progresslabel;
	public UISprite attakBg;
	public UISprite defenseBg;

	public void SetRally(long rally_id)
	{
	}

	RallyInfoData Data { get; set; }

	public void SetData(RallyInfoData data)
	{
		// Data must be assigned before RefreshFromData reads it, and the handlers are attached
		// only after the first draw.
		Data = data;
		RefreshFromData();
		// AddEventHandler removes earlier subscriptions first, so calling SetData more than once
		// does not make handlers fire twice.
		AddEventHandler();
	}
	/// <summary>
	/// Set only by OnDestroy; each event handler checks it and unsubscribes on its next call, since
	/// destruction itself does not detach them.
	/// </summary>
	bool IsDestroy { get; set; }
	
	void OnDestroy()
	{
		IsDestroy = true;
	}
	
	void RefreshFromData()
	{
		string posGo = string.Empty;
		UserData user = null;
		AllianceData aData = null;
		List<MarchData> marchIDs = new List<MarchData>(); 
		long allDamage = 0;
		long totalPower = 0;

		// Buttons are hidden before the null check so an entry without data shows no actions.
		NGUITools.SetActive(reinforceBt.gameObject, false);
		NGUITools.SetActive(disband.gameObject, false);
		NGUITools.SetActive(callbackBt.gameObject, false);
		if(Data == null)
		{
			return;
		}

		// Knight rallies take the target from BuildData (a fortress by ID, a temple by Location)
		// or a positive TargetCityID; anything else shows an empty slot.
		if(Data.Type == RallyInfoData.RallyDataType.Knight)
		{
			KnightRallyInfoData knightData = Data as KnightRallyInfoData;
			if(knightData != null)
			{
				if(knightData.BuildData != null)
				{
					switch(knightData.BuildData.Type)
					{
						case RallyBuildingData.DataType.Fortress:
							slot.SetFortress(knightData.BuildData.ID);
							break;
						case RallyBuildingData.DataType.Temple:
							slot.TempSetTemple(knightData.BuildData.Location);
							break;
					}
				}
				else
				{
					if(knightData.TargetCityID > 0)
					{
						slot.SetCity(knightData.TargetCityID, 0f);
					}
					else
					{
						slot.SetEmpty();
					}
				}
			}
			else
			{
				slot.SetEmpty();
			}
		}
		else
		{
			RallyData data = DB.DBManager.inst.DB_Rally.Get(Data.DataID);
			// Offset for slot.Setup depends on the target: world boss found gives -75, boss id
			// with no boss record or a wonder gives 65, wonder tower gives -70, and a found city
			// gives 20. A RAB boss rally, an unknown city or missing rally data keeps 0.
			float yOffset = 0f;
			if(data != null)
			{
				if(data.bossId != 0)
				{
					if(data.type == RallyData.RallyType.TYPE_RALLY_RAB)
					{
						
					}
					else
					{
						WorldBossData bossData = DBManager.inst.DB_WorldBossDB.Get(data.bossId);
						if(bossData != null)
						{
							yOffset = -75f;
						}
						else
						{
							yOffset = 65f;
						}
					}
				}
				else if(WonderUtils.IsWonder(data.location))
				{
					yOffset = 65f;
				}
				else if (WonderUtils.IsWonderTower(data.location))
				{
					yOffset = -70f;
				}
				else
				{
					CityData cityData = DBManager.inst.DB_City.Get(data.targetCityId);
					if(cityData != null)
					{
						yOffset = 20f;
					}
				}

				AllianceWarPayload.Instance.SetAcFlag(slot.transform, data.IsAcRally);
			}

			// Runs even when the rally record is missing, in which case the offset stays 0 and no
			// AC flag is set.
			slot.Setup(Data.DataID, yOffset, false);
		}

		slot.SetLayer("NGUI");

		NGUITools.SetActive(attakBg.gameObject, false);
		NGUITools.SetActive(defenseBg.gameObject, false);
		NGUITools.SetActive(disband.gameObject, false);
		NGUITools.SetActive(reinforceBt.gameObject, false);
		NGUITools.SetActive(callbackBt.gameObject, false);

		marchIDs = Data.MarchList;
		number.text = Data.JoinNum;
		troopsCount.text = Data.TroopsInfo;
		leaderName.text = Data.LeaderName;

		// Defense shows reinforce only if the player has not joined; attack shows the super rally
		// note only for SuperPVP, and the leader sees either disband or callback, never both,
		// depending on IsCallBack.
		if(Data.IsDefense)
		{
			NGUITools.SetActive(defenseBg.gameObject, true);
			NGUITools.SetActive(reinforceBt.gameObject, !Data.IsJoined);
		}
		else
		{
			NGUITools.SetActive(superRallyDesc.gameObject, Data.SubType == RallyInfoData.RallyDataSubType.SuperPVP);
			NGUITools.SetActive(attakBg.gameObject, true);
			if(!Data.IsDefense && Data.IsMyRally)
			{
				NGUITools.SetActive(disband.gameObject, !Data.IsCallBack);
				NGUITools.SetActive(callbackBt.gameObject, Data.IsCallBack);
			}
		}
		
		if(Data.IsDefense)
		{
			leaderLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_defense_leader_name", true);
			numberLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_defense_members_name", true);
			troopsLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_troops_name", true);
		}
		else
		{
			leaderLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_war_leader_name", true);
			numberLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_war_members_name", true);
			troopsLabel.text = I2.Loc.ScriptLocalization.Get("war_rally_troops_name", true);
		}

		RefreshProgresssFromData();
	}

	void RefreshProgresssFromData()
	{
		// Called every tick, it repeats the disband/callback choice so the buttons follow
		// IsCallBack after Data.Refresh without a full rebuild.
		progressBar.value = Data.ProgressValue;
		progresslabel.text = Data.ProgressContent;
		if(!Data.IsDefense && Data.IsMyRally)
		{
			NGUITools.SetActive(disband.gameObject, !Data.IsCallBack);
			NGUITools.SetActive(callbackBt.gameObject, Data.IsCallBack);
		}
	}

	//作用，让参与集结的行军回城
	public void OnCallBackRally()
	{
		// Only SuperPVP recalls ask for confirmation first, and its right button does the recall;
		// other rallies recall at once. Both paths finish in OnCallBackRallyHandler.
		if(Data.SubType == RallyInfoData.RallyDataSubType.SuperPVP)
		{
			string massage = Utils.XLAT("march_mega_rally_cancel_confirm_description");
			
			UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter()
			                         {
				title = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true),
				description = massage,
				leftButtonClickEvent = null,
				rightButtonClickEvent = () =>
				{
					GameEngine.Instance.marchSystem.RecallRally(Data.DataID, OnCallBackRallyHandler);
				}
			});
		}
		else
		{
			GameEngine.Instance.marchSystem.RecallRally(Data.DataID, OnCallBackRallyHandler);
		}
	}

	void OnCallBackRallyHandler()
	{
		// After a SuperPVP recall, SuperDefendPayload is flagged before the dialog closes.
		if(Data.SubType == RallyInfoData.RallyDataSubType.SuperPVP)
		{
			SuperDefendPayload.Instance.IsSuperRally = true;
		}
		UIManager.inst.CloseDlg(null);
	}
	
	public void Clear()
	{
		RemoveEventHandler();
	}
	
	void AddEventHandler()
	{
		// Removing a delegate that is not subscribed does nothing in C#, so this makes subscribing
		// repeatable.
		RemoveEventHandler();
		
		Oscillator.Instance.secondEvent += Process;
		DBManager.inst.DB_Rally.onRallyDataChanged += RallyDataChanged;
		DBManager.inst.DB_March.onDataChanged += OnMarchDataChanged;
	}
	
	void RallyDataChanged(long rallyId)
	{
		if(IsDestroy)
		{
			RemoveEventHandler();
			return;
		}
		// Rally events for other ids are ignored, while march events below rebuild for any march
		// id.
		if(rallyId == Data.DataID)
		{
			Data.Reset();
			RefreshFromData();
		}
	}
	
	void OnMarchDataChanged(long marchId)
	{
		if(IsDestroy)
		{
			RemoveEventHandler();
			return;
		}
		
		Data.Reset();
		RefreshFromData();
	}
	
	void Process(int time)
	{
		if(IsDestroy)
		{
			RemoveEventHandler();
			return;
		}
		
		Data.Refresh();
		RefreshProgresssFromData();
	}
	
	void RemoveEventHandler()
	{
		// The Oscillator is only unsubscribed when available; the DB events are always removed.
		if(Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= Process;
		}
		DBManager.inst.DB_Rally.onRallyDataChanged -= RallyDataChanged;
		DBManager.inst.DB_March.onDataChanged -= OnMarchDataChanged;
	}

	public void OnCancelRallyClick()
	{
		string massage = Utils.XLAT("war_rally_disband_confirmation");
		// SuperPVP replaces the default disband message.
		if(Data.SubType == RallyInfoData.RallyDataSubType.SuperPVP)
		{
			massage = Utils.XLAT("march_mega_rally_cancel_confirm_description");
		}
		UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter(){
			title = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm", true),
			description = massage,
			leftButtonClickEvent = null,
			rightButtonClickEvent = () =>
			{
				// The rally is cancelled and the UI returns to the previous dialog in one confirm
				// click.
				GameEngine.Instance.marchSystem.CancelRally(Data.DataID);	
				UIManager.inst.BackToPreDlg(null, null);
			}
		}
		);
	}

	public void OnReinforceHandler()
	{
		// Reinforcement opens march allocation with the march type, location, target and troop
		// count taken from Data.
		UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter() {
			marchType = Data.ReinforceMarchType,
			location = Data.ReinforceLocation,
			targetUid = Data.TargetID,
			targetCityId = Data.TargetCityID,
			desTroopCount = Data.DesTroopCount
		},
			true, true, true);
	}
}

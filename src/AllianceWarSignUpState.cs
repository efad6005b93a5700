/*
 * Runs the registration phase: a countdown to RegisterEndTime, sign-up conditions loaded from game
 * config, and a register or cancel button chosen by registerSuccess. When the creator presses
 * register, the button is disabled and alliance member and wonder data are fetched. Each
 * successful reply sets a ready flag, and the next UpdateUI that sees both flags runs
 * ExecuteRegisterRequest. That method checks the conditions locally and either sends the register
 * request or shows a toast for the failed condition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;
using I2.Loc;

public class AllianceWarSignUpState : AllianceWarBaseState
{
	const string CONDITION_DESCRIPTION = "alliance_warfare_conditions_description";
	const string ONLY_LEADER_TOAST = "toast_alliance_warfare_only_leader";
	const string SIGN_UP_SUCESS_TOAST = "toast_alliance_warfare_registration_success";
	const string SIGN_UP_CANCELED_TOAST = "toast_alliance_warfare_registration_cancelled";
	const string ALLIANCE_RANK_TOAST = "toast_alliance_warfare_kingdom_rank_low";
	const string ACTIVITY_IN_PROGRESS_TOAST = "toast_alliance_warfare_kingdom_invasion_open";
	const string ALLIANCE_LEVEL_TOAST = "toast_alliance_warfare_alliance_level_join";
	const string ALLIANCE_POWER_TOAST = "toast_alliance_warfare_alliance_power_join";
	const string ALLIANCE_7_DAT_TOAST = "toast_alliance_warfare_alliance_members_join";
	const string ALLIANCE_LEVEL_MIN_KEY = "alliance_warfare_sign_up_alliance_level_min";
	const string ALLIANCE_POWER_MIN_KEY = "alliance_warfare_sign_up_alliance_power_min";
	const string ALLIANCE_ACTIVITY_MEMBER_MIN_KEY = "alliance_warfare_sign_up_alliance_active_member_min";
	const string ALLIANCE_RANK_MAX_KEY = "alliance_warfare_sign_up_alliance_rank_max";
	const string ALLIANCE_SIGN_UP_CD = "alliance_warfare_sign_up_cd";
	const string DONT_HAVE_FORTRESS = "toast_alliance_warfare_conditions_no_alliance_fortess";
	/// <summary>
	/// Seconds in seven days (7 × 24 × 3600), compared with differences in server time.
	/// </summary>
	const int SEVEN_DAY_TIME = 604800;

	public UIButton signUpButton;
	public UIButton unRegisterButton;
	public UILabel signUpLabel;
	public UILabel unregisterLabel; 	
	public UILabel signUpCondition;
    public UILabel allianceWarStartTimeLabel;

    public const string REGISTER = "alliance_warfare_register";
	public const string UNREGISTER = "alliance_warfare_register_cancel";


	/// <summary>
	/// Thresholds loaded from game config by InitData; a key missing from the config leaves the
	/// earlier value, which is 0 on first show.
	/// </summary>
	private int allianceLevel;
	private long alliancePower;
	private int sevenDayActivityCount;
	private int allianceRank;
	private int signUpCd;

	/// <summary>
	/// Local copy of the registration result; it is set from IsRegistered on Show, flipped by the
	/// register and cancel callbacks, and decides which of the two buttons is visible.
	/// </summary>
	private bool registerSuccess;

	/// <summary>
	/// Set by the member and wonder fetch callbacks; UpdateUI sends the register request only when
	/// both are true, then clears both.
	/// </summary>
	private bool isAllianceMemberDataReady = false;
	private bool isWonderDataReady = false;


	public override void Show(bool requestData)
	{
		// Thresholds are loaded before base.Show, so anything base.Show triggers already sees
		// them.
		InitData();
		base.Show(false);
	}

	void InitData()
	{
		GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData(ALLIANCE_LEVEL_MIN_KEY);
		if (info != null)
		{
			allianceLevel = info.ValueInt;
		}

		info = ConfigManager.inst.DB_GameConfig.GetData(ALLIANCE_POWER_MIN_KEY);
		if (info != null)
		{
			alliancePower = info.ValueLong;
		}

		info = ConfigManager.inst.DB_GameConfig.GetData(ALLIANCE_ACTIVITY_MEMBER_MIN_KEY);
		if (info != null)
		{
			sevenDayActivityCount = info.ValueInt;
		}

		info = ConfigManager.inst.DB_GameConfig.GetData(ALLIANCE_RANK_MAX_KEY);
		if (info != null)
		{
			allianceRank = info.ValueInt;
		}

		info = ConfigManager.inst.DB_GameConfig.GetData(ALLIANCE_SIGN_UP_CD);
		if (info != null)
		{
			signUpCd = info.ValueInt;
		}

		if (allianceWarData.IsRegistered)
		{
			registerSuccess = true;
		}
		else
		{
			registerSuccess = false;
		}
	}

	public override void UpdateUI()
	{
        instruction.text = Utils.XLAT(INSTRUCTION);
        // Time left until registration closes; for example, an end of 2000 and a current time of
        // 1500 give 500.
        long countDown = allianceWarData.RegisterEndTime - NetServerTime.inst.ServerTimestamp;
		Dictionary<string, string> timePara = new Dictionary<string, string>();
		timePara.Add("0", Utils.FormatTime(countDown, true, true, true));
		state.text = ScriptLocalization.GetWithPara("alliance_warfare_enrollment_status", timePara, true);

		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", allianceLevel.ToString());
		para.Add("1", alliancePower.ToString());
		para.Add("2", sevenDayActivityCount.ToString());
		para.Add("3", allianceRank.ToString());
		signUpCondition.text = ScriptLocalization.GetWithPara(CONDITION_DESCRIPTION, para, true);

		if (registerSuccess)
		{
			ShowRegisterButton(false);
			ShowUnRegisterButton(true);
		}
		else
		{
			ShowUnRegisterButton(false);
			ShowRegisterButton(true);
			// A nonzero RegisterCDTime is the end of a cooldown. For example, a cooldown end of
			// 1000 and a current time of 940 give a diff of 60, so the button is disabled and
			// shows 60. Once the current time passes 1000, the button is enabled and the time is
			// reset to 0, so later calls skip this check.
			if (allianceWarData.RegisterCDTime != 0)
			{
				long diff = allianceWarData.RegisterCDTime - NetServerTime.inst.ServerTimestamp;
				if (diff >= 0)
				{
					signUpButton.isEnabled = false;
					signUpLabel.text = Utils.XLAT(REGISTER) + string.Format("({0})", Utils.FormatTime(diff, false, true, true));
				}
				else
				{
					signUpButton.isEnabled = true;
					signUpLabel.text = Utils.XLAT(REGISTER);
					allianceWarData.RegisterCDTime = 0;
				}
			}
			else
			{
				// This branch leaves isEnabled unchanged, so a button disabled by a pending
				// sign-up stays disabled.
				signUpLabel.text = Utils.XLAT(REGISTER);
			}
		}

		// The register request waits for both fetches and for the next UpdateUI after they finish;
		// the flags are cleared first so the request is not sent twice.
		if(isAllianceMemberDataReady && isWonderDataReady)
		{
			isAllianceMemberDataReady = false;
			isWonderDataReady = false;
			ExecuteRegisterRequest();
		}

		// The condition dictionary is reused for the start-time text.
		para.Clear();
        para.Add("0", Utils.FormatTimeYYYYMMDDHHMMSS(ActivityManager.Intance.allianceWar.FightStartTime, "-"));
        allianceWarStartTimeLabel.text = ScriptLocalization.GetWithPara("alliance_warfare_this_round_opens_description", para, true);
    }

	public override void Hide()
	{
		base.Hide();
	}

	bool IsConditionSatisfied()
	{
		// Checks in order: alliance data present, wonder not fighting, level and power at least
		// the minimum, rank from 1 up to the maximum, an alliance fortress, and enough members
		// active in the last seven days. With a maximum of 50, ranks 1 to 50 pass and rank 0
		// fails.
		bool ret = false;
		if (PlayerData.inst.allianceData != null)
		{
			if (!IsKingdomWarInProgress())
			{
				if (PlayerData.inst.allianceData.allianceLevel >= allianceLevel)
				{
					if (PlayerData.inst.allianceData.power >= alliancePower)
					{
						if (allianceWarData.AllianceRank > 0 && allianceWarData.AllianceRank <= allianceRank)
						{
							if (AllianceBuildUtils.HasAllianceFortress(PlayerData.inst.allianceId))
							{
								if (Satisify7DayActivityCondition())
								{
									ret = true;
								}
							}
						}
					}
				}
			}
		}
		return ret;
	}

	bool IsKingdomWarInProgress()
	{
		bool ret = false;
		// Looks up the wonder for the player's world; a missing record logs an error and counts as
		// no war.
		var wonder = DB.DBManager.inst.DB_Wonder.Get(PlayerData.inst.userData.world_id);
		if (wonder != null)
		{
			if (wonder.State == "fighting")
			{
				ret = true;
			}
			else
			{
				ret = false;
			}
		}
		else
		{
			D.error("can't find wonder data.");
		}

		return ret;
	}

	bool Satisify7DayActivityCondition()
	{
		int count = 0;
		bool ret = false;
		if (PlayerData.inst.allianceData != null)
		{
			// Counts members whose user record is present locally and whose last login was less
			// than seven days ago; members without a record are not counted. For example, a
			// minimum of 10 with 9 recent logins returns false. Without alliance data the count
			// stays 0.
			foreach (DB.AllianceMemberData member in PlayerData.inst.allianceData.members.datas.Values)
			{
				DB.UserData user = DB.DBManager.inst.DB_User.Get(member.uid);
				if (user != null)
				{
					if (NetServerTime.inst.ServerTimestamp - user.lastLogin < SEVEN_DAY_TIME)
					{
						count += 1;
					}
				}
			}
		}

		if (count >= sevenDayActivityCount)
		{
			ret = true;
		}
		return ret;
	}

	void ShowRegisterButton(bool show)
	{
		signUpButton.gameObject.SetActive(show);
	}

	void ShowUnRegisterButton(bool show)
	{
		unregisterLabel.text = Utils.XLAT(UNREGISTER);
		unRegisterButton.gameObject.SetActive(show);
	}

	public void OnSignUpButtonPressed()
	{
		if (PlayerData.inst.allianceData != null)
		{
			// Only the alliance creator may register; others get the leader-only toast. The button
			// stays disabled until ExecuteRegisterRequest re-enables it after a failed check.
			if (PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid)
			{
				if (!registerSuccess)
				{
					signUpButton.isEnabled = false;
					SendRegisterRequest();
				}
			}
			else
			{
				UIManager.inst.toast.Show(Utils.XLAT(ONLY_LEADER_TOAST));
			}
		}
		else
		{
			Logger.Error("There is no alliance data!");
		}
	}

	public void OnUnregisterBtnClicked()
	{
		if (PlayerData.inst.allianceData != null)
		{
			if (PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid)
			{
				if (registerSuccess)
				{
					SendUnregisterRequest(OnUnRegisterCompleteCallback);
				}
			}
			else
			{
				UIManager.inst.toast.Show(Utils.XLAT(ONLY_LEADER_TOAST));
			}
		}
		else
		{
			Logger.Error("There is no alliance data!");
		}
	}

	/// <summary>
	/// Starts the two non-blocking fetches whose callbacks set the ready flags; the register
	/// request itself is sent later from UpdateUI.
	/// </summary>
	void SendRegisterRequest()
	{
		SendGetAllianceMemberRequest(OnRequestAllianceMemberCallback, false);
		SendGetWonderDataRequest(OnWonderDataCallback, false);
	}

	void SendRegisterRequest(System.Action<bool, object> callback, bool blockScreen = true)
	{
		// Posts no payload, and the callback runs only when ret is true, so a failed request
		// leaves the flag and buttons as they were.
		MessageHub.inst.GetPortByAction("AC:register").SendRequest(null, (ret, data) =>
			{
				if (ret)
				{
					if (callback != null)
					{
						callback(ret, data);
					}
				}
			}, blockScreen);
	}

	void SendUnregisterRequest(System.Action<bool, object> callback, bool blockScreen = true)
	{
		MessageHub.inst.GetPortByAction("AC:cancelRegister").SendRequest(null, (ret, data) =>
			{
				if (ret)
				{
					if (callback != null)
					{
						callback(ret, data);
					}
				}
			}, blockScreen);
	}

	void SendGetAllianceMemberRequest(System.Action<bool, object> callback, bool blockScreen = true)
	{
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		postData["alliance_id"] = PlayerData.inst.allianceId;
		// The callback is skipped on failure, so a failed member or wonder fetch never sets its
		// ready flag, and no register request follows.
		MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(postData, (bool ret, object data) =>
		{
			if (ret)
			{
				if (callback != null)
				{
					callback(ret, data);
				}
			}
		}, blockScreen);
	}

	void SendGetWonderDataRequest(System.Action<bool, object> callback, bool blockScreen = true)
	{	
		System.Collections.Hashtable postData = new System.Collections.Hashtable();
		ArrayList list = new ArrayList();
		list.Add(PlayerData.inst.userData.world_id);
		// The server takes a list of world ids; only the player's own world is requested.
		postData["world_ids"] = list;

		MessageHub.inst.GetPortByAction("wonder:loadWonderMapData").SendRequest(postData, (ret, data) =>
			{
				if (ret)
				{
					if (callback != null)
					{
						callback(ret, data);
					}
				}
			}, blockScreen);
	}

	void ExecuteRegisterRequest()
	{
		Dictionary<string,string> para = new Dictionary<string,string>();
		// When a check fails, one toast names the first failing condition in this order: level,
		// power, rank, active members, war in progress, fortress. No toast is shown without
		// alliance data, and the button is re-enabled in every failed case.
		if (IsConditionSatisfied())
		{
			SendRegisterRequest(OnRegisterCompleteCallback);
		}
		else
		{
			if (PlayerData.inst.allianceData != null)
			{
				if (PlayerData.inst.allianceData.allianceLevel < allianceLevel)
				{
					para.Add("0", allianceLevel.ToString());
					string toast = ScriptLocalization.GetWithPara(ALLIANCE_LEVEL_TOAST, para, true);
					UIManager.inst.toast.Show(toast);
				}
				else if (PlayerData.inst.allianceData.power < alliancePower)
				{
					para.Add("0", alliancePower.ToString());
					string toast = ScriptLocalization.GetWithPara(ALLIANCE_POWER_TOAST, para, true);
					UIManager.inst.toast.Show(toast);
				}
				else if (allianceWarData.AllianceRank == 0 || allianceWarData.AllianceRank > allianceRank)
				{
					para.Add("0", allianceRank.ToString());
					string toast = ScriptLocalization.GetWithPara(ALLIANCE_RANK_TOAST, para, true);
					UIManager.inst.toast.Show(toast);
				}
				else if (!Satisify7DayActivityCondition())
				{
					para.Add("0", sevenDayActivityCount.ToString());
					string toast = ScriptLocalization.GetWithPara(ALLIANCE_7_DAT_TOAST, para, true);
					UIManager.inst.toast.Show(toast);
				}
				else if (IsKingdomWarInProgress())
				{
					UIManager.inst.toast.Show(Utils.XLAT(ACTIVITY_IN_PROGRESS_TOAST));
				}
				else if (!AllianceBuildUtils.HasAllianceFortress(PlayerData.inst.allianceId))
				{
					UIManager.inst.toast.Show(Utils.XLAT(DONT_HAVE_FORTRESS));
				}
			}

			signUpButton.isEnabled = true;
		}
	}

	void OnRequestAllianceMemberCallback(bool ret, object data)
	{
		if(ret)
		{
			isAllianceMemberDataReady = true;
		}
	}

	void OnWonderDataCallback(bool ret, object data)
	{
		if(ret)
		{
			isWonderDataReady = true;
		}
	}

	void OnRegisterCompleteCallback(bool ret, object data)
	{
		if (ret)
		{
			UIManager.inst.toast.Show(Utils.XLAT(SIGN_UP_SUCESS_TOAST));
			registerSuccess = true;
			// UpdateUI switches the buttons using the new flag, and RequestData refreshes the war
			// data.
			UpdateUI();
			RequestData();
		}
	}

	void OnUnRegisterCompleteCallback(bool ret, object data)
	{
		if (ret)
		{
			UIManager.inst.toast.Show(Utils.XLAT(SIGN_UP_CANCELED_TOAST));
			registerSuccess = false;
			UpdateUI();
			RequestData();
		}
	}

}

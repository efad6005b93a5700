/*
 * Decides whether an entry button for one of two anniversary themes is shown, by checking server
 * time against the anniversary payload's time windows and its open flag, and keeps a
 * theme-specific effect prefab under the root node. UpdateUI runs CheckShowTime, then
 * ShouldShowHUD, then either SetVFX or DeleteVFX, and writes the remaining time. _vfxName and
 * _vfxObj are shared by SetVFX and DeleteVFX, so the effect is reloaded only when the wanted name
 * changes. OnEntranceClicked routes a click by theme and by setStatus. It either fetches
 * super-login data before picking a popup or dialog, or falls through to CheckGoldenMan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// 一周年年夜庆相关活动的入口
/// </summary>
public class AnniversaryHUD : MonoBehaviour
{
	/// <summary>
	/// Joined with the name from GetThemeName to form the asset path, e.g.
	/// "Prefab/Anniversary/icon_first_year" for the tournament theme.
	/// </summary>
	private const string VFX_PATH = "Prefab/Anniversary/";

	public GameObject rootNode;
	public UILabel remainTime;
	/// <summary>
	/// Only "anniversary_iap" and "anniversary_tournament" match a branch; any other value makes
	/// ShouldShowHUD false and makes OnEntranceClicked do nothing past the IsOpen check.
	/// </summary>
	public string anniversaryTheme;

	/// <summary>
	/// Name of the effect currently loaded; empty means none, and SetVFX compares against it.
	/// </summary>
	private string _vfxName = string.Empty;
	private GameObject _vfxObj;
	/// <summary>
	/// When false, UpdateUI returns at once and OnEntranceClicked takes its alternate branches.
	/// </summary>
	public bool setStatus = true;

	void Start()
	{
	}

	void OnEnable()
	{
	}

	private void OnSecondEvent(int time)
	{
		if (gameObject)
		{
		}
	}

	private void OnTournamentPointChanged(int count)
	{
		if (anniversaryTheme == "anniversary_tournament" && gameObject != null)
		{
			Transform pointTrans = transform.FindChild("AnnvTournamentBtn/BadgeBkg/Counter");
			if (pointTrans)
			{
				UILabel count_label = pointTrans.GetComponent<UILabel>();
				if (count_label)
				{
					count_label.text = count.ToString();
					// The counter's parent badge is hidden for zero or negative counts: count 3
					// shows "3" with the badge, count 0 hides the badge.
					NGUITools.SetActive(count_label.transform.parent.gameObject, count > 0);
				}
			}
		}
	}

	private void UpdateUI()
	{
		if (!setStatus)
		{
			return;
		}

		// Runs before the show decision, so the timer's visibility is updated even when the HUD is
		// then hidden.
		CheckShowTime();
		if (ShouldShowHUD())
		{
			NGUITools.SetActive(rootNode, true);
			SetVFX(GetThemeName());
			if (remainTime != null)
			{
				// The difference is positive here, because ShouldShowHUD requires the server
				// timestamp to be below EndTime.
				remainTime.text = Utils.FormatTime(AnniversaryIapPayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);
			}
		}
		else
		{
			if (rootNode.activeInHierarchy)
			{
				NGUITools.SetActive(rootNode, false);
			}

			// Also resets _vfxName, so the next time the HUD shows, SetVFX loads the effect again.
			DeleteVFX();
		}
	}

	/// <summary>
	/// 检查周年赛剩余时间
	/// </summary>
	private void CheckShowTime()
	{
		if (anniversaryTheme == "anniversary_tournament" && remainTime != null)
		{
			// The timer parent is visible only in the half-open window from TournamentStartTime
			// (inclusive) to EndTime (exclusive); the iap theme leaves it untouched.
			NGUITools.SetActive(remainTime.transform.parent.gameObject,
			                    NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.TournamentStartTime &&
			                    NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime);
		}
	}

	/// <summary>
	/// 判断入口是否应该出现
	/// </summary>
	private bool ShouldShowHUD()
	{
		// Both windows are half-open, with start inclusive and end exclusive; the tournament uses
		// TournamentShowTime, so the entry can appear before CheckShowTime reveals the timer.
		bool show = false;
		switch (anniversaryTheme)
		{
		case "anniversary_iap":
			show = NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.StartTime;
			show &= NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime;
			break;
		case "anniversary_tournament":
			show = NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.TournamentShowTime;
			show &= NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime;
			break;
		}

		// 如果服务器下发的礼包功能开关是关着的，或者本地礼包数据里是关闭的就不出入口
		show &= AnniversaryIapPayload.Instance.IsOpen;

		return show;
	}

	private string GetThemeName()
	{
		string res = string.Empty;
		switch (anniversaryTheme)
		{
		case "anniversary_iap":
			res = "icon_first_countdown";
			break;
		case "anniversary_tournament":
			res = "icon_first_year";
			break;
		}

		return res;
	}

	/// <summary>
	/// 设置入口特效
	/// </summary>
	private void SetVFX(string vfxUsedName)
	{
		// An unchanged name means the effect is already in place, so repeated UpdateUI calls do
		// not reload it.
		if (_vfxName != vfxUsedName)
		{
			DeleteVFX();
			_vfxName = vfxUsedName;
			// The loaded asset is the prefab; Instantiate replaces the reference with the scene
			// clone that DeleteVFX destroys. If loading fails, _vfxName stays set, so no retry
			// happens until DeleteVFX runs or the name changes.
			_vfxObj = AssetManager.Instance.HandyLoad(VFX_PATH + _vfxName, typeof(GameObject)) as GameObject;
			if (_vfxObj != null)
			{
				_vfxObj = UnityEngine.Object.Instantiate(_vfxObj);
				_vfxObj.transform.parent = rootNode.transform;
				_vfxObj.transform.localPosition = Vector3.zero;
				_vfxObj.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// 销毁特效
	/// </summary>
	private void DeleteVFX()
	{
		_vfxName = string.Empty;
		if (_vfxObj != null)
		{
			Destroy(_vfxObj);
			_vfxObj = null;
		}
	}

	/// <summary>
	/// 点击入口后的逻辑
	/// </summary>
	public void OnEntranceClicked()
	{
		// When closed, there is no click trace and no dialog for either theme.
		if (!AnniversaryIapPayload.Instance.IsOpen)
			return;
		switch (anniversaryTheme)
		{
		case "anniversary_iap":
			OperationTrace.TraceClick(ClickArea.IAPAnniversary);
			if (setStatus)
			{
			}
			else
			{
				// Sorting by day makes index CurrentDay - 1 the entry for that day: with
				// CurrentDay 3, the third-lowest day is read.
				List<SuperLoginMainInfo> superLoginMainInfo = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup("super_log_in_1_year_celebration");
				if (superLoginMainInfo != null)
				{
					superLoginMainInfo.Sort(delegate(SuperLoginMainInfo a, SuperLoginMainInfo b)
					                        {
						return a.day.CompareTo(b.day);
					});
				}

				// Limits CurrentDay to 1..Count, so the index used inside the callback is in
				// range.
				if (superLoginMainInfo != null && SuperLoginPayload.Instance.CurrentDay > 0 &&
				    SuperLoginPayload.Instance.CurrentDay <= superLoginMainInfo.Count)
				{
					SuperLoginPayload.Instance.RequestServerData(delegate(bool ret, object data)
					                                             {
						if (ret)
						{
							// The popup opens when the activity can show and today's reward is not
							// yet collected; otherwise CheckGoldenMan runs with the pre-start
							// popup allowed.
							if (SuperLoginPayload.Instance.CanActivityShow("super_log_in_1_year_celebration") &&
							    superLoginMainInfo[SuperLoginPayload.Instance.CurrentDay - 1].RewardState != SuperLoginPayload.DailyRewardState.HAS_GOT)
							{
								UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryPopup", null);
							}
							else
							{
								CheckGoldenMan(true);
							}
						}
					}, true);
				}
				else
				{
					// With no config or CurrentDay out of range, the flag stays false, so
					// CheckGoldenMan skips its pre-start popup branch.
					CheckGoldenMan();
				}
			}

			break;
		case "anniversary_tournament":
			OperationTrace.TraceClick(ClickArea.AnniversaryTournament);
			if (setStatus)
			{
				UIManager.inst.OpenDlg("Anniversary/AnniversaryMainDlg",
				                       new AnniversaryMainDlg.Parameter
				                       {
					catalogType = AnniversaryCatalog.CatalogType.TOURNAMENT
				                       }, true, true);
			}
			else
			{
				// The over check reads AnniversaryManager's EndTime, while the open window reads
				// the payload's times; if neither condition holds, nothing opens.
				if (AnniversaryManager.Instance.EndTime <= NetServerTime.inst.ServerTimestamp)
				{
					UIManager.inst.OpenDlg("Anniversary/AnniversaryOverDlg");
				}
				else if (NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.TournamentShowTime &&
				         NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.EndTime)
				{
					UIManager.inst.OpenDlg("Anniversary/AnniversaryMainDlg",
					                       new AnniversaryMainDlg.Parameter
					                       {
						catalogType = AnniversaryCatalog.CatalogType.TOURNAMENT
					                       }, true, true);
				}
			}

			break;
		}
	}

	/// <summary>
	/// Tries in order the IAP dialog, the pre-start popup (only when firstAnniversaryStart is
	/// true), and the closed toast; if none applies, nothing happens.
	/// </summary>
	private void CheckGoldenMan(bool firstAnniversaryStart = false)
	{
		if (AnniversaryIapPayload.Instance.ShouldShowAnnvIap)
		{
			UIManager.inst.OpenDlg("Anniversary/AnniversaryMainDlg",
			                       new AnniversaryMainDlg.Parameter
			                       {
				catalogType = AnniversaryCatalog.CatalogType.IAP_PACKAGE
			                       }, true, true);
		}
		else if (NetServerTime.inst.ServerTimestamp < AnniversaryIapPayload.Instance.StartTime && firstAnniversaryStart)
		{
			SuperLoginPayload.Instance.RequestServerData(delegate(bool ret, object data)
			                                             {
				if (ret && SuperLoginPayload.Instance.CanActivityShow("super_log_in_1_year_celebration"))
				{
					UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryPopup", null);
				}
			}, true);
		}
		else if (NetServerTime.inst.ServerTimestamp >= AnniversaryIapPayload.Instance.EndTime)
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_1_year_tournament_close"));
		}
	}
}

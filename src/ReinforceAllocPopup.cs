/*
 * Shows how much reinforcement room a map target has and lets the player send reinforcements into
 * it. Show copies the caller's data and looks up the target tile in the pit or PVP map. Wonders
 * and wonder towers take their troop counts from the tile; other targets ask the server through
 * PVP:getReinforceList. Both paths end in _freshData, which shows a count and progress bar, a full
 * message or a no embassy message. The reinforce button passes the remaining room to
 * OnPopupCallback.
 */
using System;
using System.Collections;
using UnityEngine;
using UI;

public class ReinforceAllocPopup : MonoBehaviour
{
	/// <summary>
	/// True while the object is disabled, so a server reply that arrives after the popup has closed
	/// is dropped.
	/// </summary>
	private bool isClose;
	/// <summary>
	/// Room left for reinforcements, set by _freshData and passed to OnPopupCallback.
	/// </summary>
	long leftReinforceCount;
	long totalCapacity;
	public class Data
	{
		public Coordinate targetLocation;
		public long targetUid;
		public long tileOwnerId;
		public long targetCityId = -1;
		public System.Action<long> OnPopupCallback;

		/// <summary>
		/// Takes the caller's values into this popup's own Data, which Show then changes
		/// (tileOwnerId) without touching the caller's object.
		/// </summary>
		public void Copy(Data orgData)
		{
			targetUid = orgData.targetUid;
			tileOwnerId = orgData.tileOwnerId;
			targetCityId = orgData.targetCityId;
			targetLocation = orgData.targetLocation;
			OnPopupCallback = orgData.OnPopupCallback;
		}
	}

	[Serializable]
	public class Panel
	{
		public Transform reinforceContainer;
		public UIProgressBar reinforceProgress;
		public UILabel reinforceCount;
		public UILabel noEmbassyWarning;
		public UIButton BT_cancel;
		public UIButton BT_reinforce;
	}

	public void OnEnable()
	{
		isClose = false;
	}

	public void OnDisable()
	{
		isClose = true;
	}

	public void Show(Data inData)
	{
		gameObject.SetActive(true);
		data.Copy(inData);
		long useCount;
		long maxCount;
		TileData tileData = null;
		// K selects the map that holds the tile: the pit map or the PVP map.
		if (MapUtils.IsPitWorld(data.targetLocation.K))
		{
			tileData = PitMapData.MapData.GetReferenceAt(data.targetLocation);
		}
		else
		{
			tileData = PVPMapData.MapData.GetReferenceAt(data.targetLocation);
		}

		if (tileData != null)
		{
			data.tileOwnerId = tileData.OwnerID;
            if (WonderUtils.IsWonder(data.targetLocation))
			{
                // Wonders use the tile's own troop count without the leader, and no server request
                // is made.
                useCount = tileData.WonderData.CurrentTroopsCountExcludeLeader;
                maxCount = tileData.WonderData.MaxTroopsCount;
                _freshData(useCount, maxCount);

				return;
			}
            else if (WonderUtils.IsWonderTower(data.targetLocation))
            {
                useCount = tileData.WonderTowerData.CurrentTroopsCountExcludeLeader;
                maxCount = tileData.WonderTowerData.MaxTroopsCount;
                _freshData(useCount, maxCount);
                return;
            }
		}
		else
		{
			// Without a tile, tileOwnerId becomes 0.
			data.tileOwnerId = 0;
		}

		Hashtable args = new Hashtable();
		args["uid"] = PlayerData.inst.uid;
		// Asks about targetUid, or about the tile owner when targetUid is 0.
		args["opp_uid"] = data.targetUid == 0 ? data.tileOwnerId : data.targetUid;
		MessageHub.inst.GetPortByAction("PVP:getReinforceList").SendRequest(args, OnReinforceDataFresh, true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnReinforceDataFresh(bool result, object orgData)
	{
		if (this.isClose)
		{
			return;
		}
		// A capacity missing from the reply leaves totalCapacity at 0, which shows the no embassy
		// message.
		long useCount = 0;
		totalCapacity = 0;
		// A failed request changes nothing on screen.
		if (result)
		{
			Hashtable data = orgData as Hashtable;
			if (data.ContainsKey("capacity_info"))
			{
				data = data["capacity_info"] as Hashtable;
				if (data != null)
				{
					if (data.ContainsKey("troops_amount"))
						useCount = Utils.TryParseLong(data, "troops_amount");
					if (data.ContainsKey("capacity"))
						totalCapacity = Utils.TryParseLong(data, "capacity");
				}
			}
			_freshData(useCount, totalCapacity);
		}
	}

	void _freshData(long totalTroop, long totalCapacity)
	{
		// Example: a capacity of 500 with 320 troops leaves 180, shows "320/500" and a bar at
		// 0.64; 500 troops or more show the full message and disable the reinforce button; a
		// capacity of 0 shows the no embassy message.
		if (totalCapacity > 0)
		{
			leftReinforceCount = totalCapacity - totalTroop;
			if (leftReinforceCount > 0) // 还有剩余的给增援的名额
			{
				this.panel.reinforceContainer.gameObject.SetActive(true);
				this.panel.noEmbassyWarning.gameObject.SetActive(false);
				this.panel.BT_reinforce.isEnabled = true;

				this.panel.reinforceCount.text = string.Format("{0}/{1}", Utils.ConvertNumberToNormalString(totalTroop), Utils.ConvertNumberToNormalString(totalCapacity));
				this.panel.reinforceProgress.value = (float)totalTroop / totalCapacity;
				if (leftReinforceCount == 0)
				{
					UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter
					{
						title = Utils.XLAT("id_uppercase_warning"),
						description = "No space left *",
						buttonClickEvent = () =>
						{
							UIManager.inst.CloseAllPopup();
							UIManager.inst.BackToPreDlg();
						},
						closeButtonCallbackEvent = () =>
						{
							UIManager.inst.CloseAllPopup();
							UIManager.inst.BackToPreDlg();
						}
					});
				}
			}
			else // 已经没有剩余名额了
			{
				this.panel.reinforceContainer.gameObject.SetActive(false);
				this.panel.noEmbassyWarning.gameObject.SetActive(true);
				this.panel.noEmbassyWarning.text = Utils.XLAT("embassy_reinforcement_capacity_full");
				this.panel.BT_reinforce.isEnabled = false;
			}
		}
		else // 没有大使馆
		{
			this.panel.reinforceContainer.gameObject.SetActive(false);
			this.panel.noEmbassyWarning.gameObject.SetActive(true);
			this.panel.noEmbassyWarning.text = Utils.XLAT("embassy_target_no_embassy");
			this.panel.BT_reinforce.isEnabled = false;
		}
	}

	public void OnCancelReinforceButtonClick()
	{
		UIManager.inst.BackToPreDlg();
	}

	public void OnReinforceButtonClick()
	{
		// Hides before the callback, which receives the room left, such as 180 in the example
		// above.
		Hide();
		if (this.data.OnPopupCallback != null)
		{
			this.data.OnPopupCallback(leftReinforceCount);
		}
	}

	[SerializeField]
	private Panel panel;

	private Data data = new Data();

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset. It finds the child
	/// objects by path and binds the two buttons to their handlers, clearing any earlier bindings
	/// first.
	/// </summary>
	public void Reset()
	{
		var tmpObj = transform.Find("ReinforceContainer").gameObject;
		panel.reinforceContainer = tmpObj.transform;
		tmpObj = transform.Find("ReinforceContainer/ProcessBar").gameObject;
		panel.reinforceProgress = tmpObj.GetComponent<UISlider>();
		tmpObj = transform.Find("ReinforceContainer/ProcessBar/RatioValue").gameObject;
		panel.reinforceCount = tmpObj.GetComponent<UILabel>();
		tmpObj = transform.Find("NoEmbassyWarning").gameObject;
		panel.noEmbassyWarning = tmpObj.GetComponent<UILabel>();
		tmpObj = transform.Find("CancelBtn").gameObject;
		panel.BT_cancel = tmpObj.GetComponent<UIButton>();
		panel.BT_cancel.onClick.Clear();
		panel.BT_cancel.onClick.Add(new EventDelegate(OnCancelReinforceButtonClick));
		tmpObj = transform.Find("ReinforceBtn").gameObject;
		panel.BT_reinforce = tmpObj.GetComponent<UIButton>();
		panel.BT_reinforce.onClick.Clear();
		panel.BT_reinforce.onClick.Add(new EventDelegate(OnReinforceButtonClick));
	}
}

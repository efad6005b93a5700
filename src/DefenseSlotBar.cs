/*
 * Shows one defending march in a slot row: its number, owner, troop count, a collapsible per-troop
 * breakdown and a countdown bar. Setup loads the march from DB_March, builds the breakdown and
 * draws the timer right away. While the march is still moving, OnSecond subscribes itself to the
 * Oscillator second event and keeps redrawing until the march arrives or reinforces. The
 * isSecondUpdate flag records that ticks are wanted, so OnDisable can drop the handler and
 * OnEnable can restore it without losing that choice.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class DefenseSlotBar : MonoBehaviour
{
	[Serializable]
	protected class Panel
	{
		public UILabel indexCount;

		public UISprite playerIcon;

		public UILabel playerName;

		public UILabel troopsCount;

		public Transform marchTimeContainer;

		public UISlider marchTimeSlider;

		public UILabel marchTimeLeftText;

		public UILabel LB_Reinforced;

		public UIButton BT_SlotExpend;

		public TweenRotation TweenRotate_ExpendButton;

		public TweenScale TweenScale_ExpendDetals;

		public UIWidget detailContainer;

		public UIWidget detailsTitle;

		public RallySlotBarDetail detailBarOrg;

		public UIWidget detailBarOrgWidget;

		/// <summary>
		/// Layout numbers used by SetupInfo: the detail container sits this far below the bar, and
		/// each shown troop row adds detailSlotPadding to the container height, with detailOffset
		/// added once.
		/// </summary>
		public int basicContainerHalfHeight = 185;

		public int detailSlotPadding = 200;

		public int detailOffset = 60;
	}

	/// <summary>
	/// Null when no march with the given id exists; the draw methods then return early and leave
	/// the other labels as they were.
	/// </summary>
	private DB.MarchData _marchData;

	[SerializeField]
	private Panel panel;

	private bool _detailExpended;

	/// <summary>
	/// Pool of breakdown rows that only grows; surplus rows are hidden rather than destroyed, so a
	/// later Setup can reuse them.
	/// </summary>
	private List<RallySlotBarDetail> _details = new List<RallySlotBarDetail>();

	/// <summary>
	/// True while OnSecond should receive per-second ticks; it stays true across disable and enable
	/// so the subscription can be restored.
	/// </summary>
	private bool isSecondUpdate;

	/// <summary>
	/// Reading gives 0 when the march was not found; writing replaces _marchData with a fresh
	/// lookup, so the cached data is only as current as the last Setup.
	/// </summary>
	private long _marchId
	{
		get
		{
			if (_marchData != null)
			{
				return _marchData.marchId;
			}
			return 0L;
		}
		set
		{
			_marchData = DBManager.inst.DB_March.Get(value);
		}
	}

	public bool detailExpended
	{
		get
		{
			return _detailExpended;
		}
		set
		{
			// Tweens play only on a real change, so assigning the current value is a no-op;
			// because the field starts false, the first collapse in SetupInfo plays nothing.
			if (value != _detailExpended)
			{
				_detailExpended = value;
				if (_detailExpended)
				{
					panel.TweenScale_ExpendDetals.PlayForward();
					panel.TweenRotate_ExpendButton.PlayForward();
				}
				else
				{
					panel.TweenScale_ExpendDetals.PlayReverse();
					panel.TweenRotate_ExpendButton.PlayReverse();
				}
			}
		}
	}

	/// <summary>
	/// The march must be looked up before SetupInfo and OnSecond read it, and calling OnSecond here
	/// draws the timer without waiting for the first tick.
	/// </summary>
	public void Setup(int index, long marchId)
	{
		_marchId = marchId;
		SetupInfo(index);
		OnSecond(NetServerTime.inst.ServerTimestamp);
	}

	private void SetupInfo(int index)
	{
		// Slots are shown one-based, so index 0 displays 1.
		panel.indexCount.text = (index + 1).ToString();
		if (_marchData == null)
		{
			return;
		}
		if (_marchData != null && _marchData.troopsInfo.troops != null)
		{
			// Rows are added only for the shortfall, and row i sits one row height lower per
			// index; with a height of 50, the rows for i = 0 and i = 2 land at -50 and -150.
			if (_details.Count < _marchData.troopsInfo.troops.Count)
			{
				for (int i = _details.Count; i < _marchData.troopsInfo.troops.Count; i++)
				{
					GameObject detailRow = NGUITools.AddChild(panel.detailContainer.gameObject, panel.detailBarOrg.gameObject);
					detailRow.transform.localPosition = new Vector3(0f, -(i + 1) * panel.detailBarOrgWidget.height);
					detailRow.name = string.Format("{0}", 100 + i);
					RallySlotBarDetail detail = detailRow.GetComponent<RallySlotBarDetail>();
					_details.Add(detail);
				}
			}
			int usedRows = 0;
			using (Dictionary<string, Unit>.ValueCollection.Enumerator enumerator = _marchData.troopsInfo.troops.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					_details[usedRows].Setup(enumerator.Current);
					_details[usedRows].gameObject.SetActive(true);
					usedRows++;
				}
			}
			for (int j = usedRows; j < _details.Count; j++)
			{
				_details[j].gameObject.SetActive(false);
			}
			panel.detailContainer.transform.localPosition = new Vector3(0f, -panel.basicContainerHalfHeight);
			// For example, a title of 40 with three troops gives 40 + 3 * 200 + 60 = 700 under the
			// default padding and offset.
			panel.detailContainer.height = panel.detailsTitle.height + usedRows * panel.detailSlotPadding + panel.detailOffset;
			detailExpended = false;
			panel.troopsCount.text = Utils.ConvertNumberToNormalString(_marchData.troopsInfo.totalCount);
		}
	}

	public void OnSecond(int serverTime)
	{
		if (_marchData == null)
		{
			return;
		}
		panel.playerName.text = _marchData.ownerUserName;
		// Reinforcing hides the timer and stops ticks; marching and returning show it; any other
		// state leaves the panel and the subscription untouched.
		if (_marchData.state == DB.MarchData.MarchState.reinforcing)
		{
			panel.marchTimeContainer.gameObject.SetActive(false);
			panel.LB_Reinforced.gameObject.SetActive(true);
			RemoveSecondUpdate();
		}
		else if (_marchData.state == DB.MarchData.MarchState.marching || _marchData.state == DB.MarchData.MarchState.returning)
		{
			if (NetServerTime.inst.ServerTimestamp < _marchData.timeDuration.endTime)
			{
				panel.marchTimeContainer.gameObject.SetActive(true);
				// The slider is elapsed time scaled by the stored reciprocal of the duration, so a
				// 100 second march that began 40 seconds ago shows 0.4; the current server time is
				// read directly instead of from the serverTime argument.
				panel.marchTimeSlider.value = _marchData.timeDuration.oneOverTimeDuration * (NetServerTime.inst.ServerTimestamp - _marchData.timeDuration.startTime);
				panel.marchTimeLeftText.text = Utils.FormatTime(_marchData.timeDuration.endTime - NetServerTime.inst.ServerTimestamp, false, false, true);
				AddSecondUpdate();
			}
			else
			{
				// Once the end time is reached, the bar is swapped for the reinforced label and
				// ticks stop.
				panel.marchTimeContainer.gameObject.SetActive(false);
				panel.LB_Reinforced.gameObject.SetActive(true);
				RemoveSecondUpdate();
			}
		}
	}

	private void AddSecondUpdate()
	{
		// The flag keeps the handler from being added twice.
		if (!isSecondUpdate)
		{
			Oscillator.Instance.secondEvent += OnSecond;
			isSecondUpdate = true;
		}
	}

	private void RemoveSecondUpdate()
	{
		if (isSecondUpdate)
		{
			// The Oscillator may no longer be available; the flag is cleared either way so
			// OnEnable will not resubscribe.
			if (Oscillator.IsAvailable)
			{
				Oscillator.Instance.secondEvent -= OnSecond;
			}
			isSecondUpdate = false;
		}
	}

	public void OnEnable()
	{
		// Restores the handler that OnDisable removed, without touching the flag.
		if (isSecondUpdate)
		{
			Oscillator.Instance.secondEvent += OnSecond;
		}
	}

	public void OnDisable()
	{
		if (isSecondUpdate && Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	public void OnExpandButtonClick()
	{
		detailExpended = !detailExpended;
	}
}

/*
 * Shows one group of alliances in the current battle round, along with the event log of the picked
 * alliance. OnShow takes the group, the picked alliance and the phase from a Parameter. It then
 * builds pooled slots in a table, one per alliance, and hands the picked alliance to the record
 * view. A per-second tick refreshes the status text and the refresh-button cooldown, and it leaves
 * the dialog once the activity is no longer in any battle state. A refresh re-requests the data,
 * rebuilds the view if an alliance comes back, and restarts the five-second cooldown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public class PeakednessBattleSituationDlg : Dialog
	{
		private const int REFRESH_COOLDOWN_SECONDS = 5;

		[SerializeField]
		private PeakednessBattleSituationRecordView _recordView;

		[SerializeField]
		private UILabel _labelTitle;
		
		[SerializeField]
		private UILabel _labelStatus;

		[SerializeField]
		private UIButton _buttonRefresh;
		
		[SerializeField]
		private UILabel _labelRefreshButton;
		
		[SerializeField]
		private UIScrollView _scrollView;
		
		[SerializeField]
		private UITable _table;
		
		[SerializeField]
		private GameObject _itemPrefab;
		
		private PeakednessBattleGroupData _groupData;
		private PeakednessBattleGroupAllianceData _pickedAllianceData;
		
		private string _phase;
		
		/// <summary>
		/// Counts down once per OnSecond call. While it is above zero, the refresh button stays
		/// disabled.
		/// </summary>
		private int _refreshCooldownSeconds;
		
		/// <summary>
		/// Live slots keyed by their 1-based position in the group's alliance list.
		/// </summary>
		private Dictionary<long, PeakednessBattleGroupSlot> _itemDict = new Dictionary<long, PeakednessBattleGroupSlot>();
		
		private GameObjectPool _itemPool = new GameObjectPool();

		public class Parameter : DialogParameter
		{
			public PeakednessBattleGroupData groupData;
			public PeakednessBattleGroupAllianceData pickedAllianceData;
			public string phase;
		}
		
		private void Start()
		{
			UIViewport viewPort = GetComponentInChildren<UIViewport>();
			
			if (null != viewPort)
			{
				viewPort.sourceCamera = UIManager.inst.ui2DCamera;
			}
		}
		
		public override void OnShow(UIControler.UIParameter orgParam = null)
		{
			base.OnShow(orgParam);
			
			// Without a Parameter, the dialog keeps the data from its previous showing.
			Parameter parameter = orgParam as Parameter;
			
			if (null != parameter)
			{
				_groupData = parameter.groupData;
				_pickedAllianceData = parameter.pickedAllianceData;
				_phase = parameter.phase;
			}
			
			_itemPrefab.SetActive(false);
			
			AddEventHandler();
			
			UpdateUI();
			
			// Draws the status text and refresh button at once instead of waiting up to a second
			// for the first tick.
			OnSecond(0);
		}
		
		public override void OnHide(UIControler.UIParameter orgParam = null)
		{
			base.OnHide(orgParam);
			
			// Releases the record slots and this dialog's own slots after the tick subscription is
			// removed.
			_recordView.Hide();
			
			RemoveEventHandler();
			
			ClearData();
		}
		
		private void UpdateUI()
		{
			ShowMainUI();
			
			ShowTopUI();
			
			ShowBottomUI();
		}
		
		private void ShowMainUI()
		{
			_labelTitle.text = PeakednessBattlePayload.Instance.GetRoundName(PeakednessBattlePayload.Instance.GetRoundTypeByPhase(_phase));
		}
		
		private void ShowTopUI()
		{
			// Returns all existing slots to the pool before rebuilding, so repeated refreshes do
			// not stack rows.
			ClearData();
			
			if (null != _groupData && null != _groupData.allianceDataList)
			{
				for (int i = 1; i <= _groupData.allianceDataList.Count; ++i)
				{
					PeakednessBattleGroupSlot slot = GenerateSlot();
					
					// The slot is marked as picked only when both the alliance id and the world id
					// match, so the same alliance id from another world is not highlighted.
					slot.SetData(i, PeakednessBattlePayload.Instance.GetRoundTypeByPhase(_phase), PeakednessBattleGroupResultDlg.GroupType.BATTLING, _groupData.allianceDataList[i - 1], _pickedAllianceData.allianceId == _groupData.allianceDataList[i - 1].allianceId && _pickedAllianceData.worldId == _groupData.allianceDataList[i - 1].worldId, false);
					
					// Each slot reports when its selection is cleared, and the handler then hides
					// the selection mark on every slot.
					slot.OnGroupAllianceSelectedStatusCleared += OnGroupAllianceSelectedStatusCleared;
					
					_itemDict.Add(i, slot);
				}
			}
			
			Reposition();
		}
		
		private void ShowBottomUI()
		{
			// Hide before Show releases the old log rows, even though Show rebuilds the rows
			// itself.
			_recordView.Hide();
			
			_recordView.Show(_pickedAllianceData);
		}
		
		private void ClearData()
		{
			foreach (KeyValuePair<long, PeakednessBattleGroupSlot> pair in _itemDict)
			{
				// Unsubscribed before pooling, so a reused slot does not fire this handler twice.
				pair.Value.OnGroupAllianceSelectedStatusCleared -= OnGroupAllianceSelectedStatusCleared;
				
				GameObject go = pair.Value.gameObject;
				
				go.SetActive(false);
				
				_itemPool.Release(go);
			}
			
			_itemDict.Clear();
			
			_itemPool.Clear();
		}
		
		private void Reposition()
		{
			_table.repositionNow = true;
			
			_table.Reposition();
			
			_scrollView.ResetPosition();
		}
		
		private PeakednessBattleGroupSlot GenerateSlot()
		{
			_itemPool.Initialize(_itemPrefab, _table.gameObject);
			
			_itemPrefab.SetActive(false);
			
			GameObject go = _itemPool.AddChild(_table.gameObject);
			
			go.SetActive(true);
			// Slots are shown at 80 percent of the prefab's size.
			go.transform.localScale = Vector3.one * 0.8F;
			
			PeakednessBattleGroupSlot slot = go.GetComponent<PeakednessBattleGroupSlot>();
			
			return slot;
		}
		
		private void AddEventHandler()
		{
			Oscillator.Instance.secondEvent += OnSecond;
		}
		
		private void RemoveEventHandler()
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
		
		private void OnSecond(int time)
		{
			_labelStatus.text = ActivityManager.Intance.PeakednessBattle.StatusDescription;
			if (_refreshCooldownSeconds > 0)
			{
				// The post-decrement shows the current value and then lowers it. After a refresh
				// sets 5, the label reads 5s, 4s, 3s, 2s and 1s on successive calls, and the call
				// after that re-enables the button.
				_labelRefreshButton.text = string.Format("{0}({1}s)", Utils.XLAT("id_uppercase_refresh"), _refreshCooldownSeconds--);
				
				_buttonRefresh.isEnabled = false;
			}
			else
			{
				_refreshCooldownSeconds = 0;
				
				_labelRefreshButton.text = Utils.XLAT("id_uppercase_refresh");
				
				_buttonRefresh.isEnabled = true;
			}

			// The dialog leaves for the previous one in every state except the four battle states,
			// including the break between rounds.
			if(ActivityManager.Intance.PeakednessBattle.CurrentState != PeakednessBattleActivityData.State.PreliminariesBattle
				&& ActivityManager.Intance.PeakednessBattle.CurrentState != PeakednessBattleActivityData.State.QuarterFinalsBattle
				&& ActivityManager.Intance.PeakednessBattle.CurrentState != PeakednessBattleActivityData.State.SemiFinalsBattle
				&& ActivityManager.Intance.PeakednessBattle.CurrentState != PeakednessBattleActivityData.State.FinalsBattle)
				{
					UIManager.inst.BackToPreDlg();
				}
		}
		
		public void OnRefreshButtonClick()
		{
			RoundType roundType = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(_phase);
			
			PeakednessBattlePayload.Instance.RequestBattleSituationData(roundType, _pickedAllianceData, delegate(PeakednessBattleGroupData groupData, PeakednessBattleGroupAllianceData groupAllianceData) {
				// A null alliance result leaves the current view untouched, but the cooldown still
				// starts.
				if (null != groupAllianceData)
				{
					_pickedAllianceData = groupAllianceData;
					
					_groupData = groupData;
					
					UpdateUI();
				}
				
				_refreshCooldownSeconds = REFRESH_COOLDOWN_SECONDS;
				
				OnSecond(0);
			});
		}
		
		private void OnGroupAllianceSelectedStatusCleared()
		{
			foreach (KeyValuePair<long, PeakednessBattleGroupSlot> pair in _itemDict)
				pair.Value.HideSelectedStatus();
		}
	}
}

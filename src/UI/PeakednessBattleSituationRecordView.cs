/*
 * Lists the event logs of one alliance as pooled record slots in a scrollable table. Show stores
 * the alliance and rebuilds. The rebuild first returns existing slots to the pool, then creates
 * one slot per log entry in list order, and finally resets the table layout and scroll position.
 * Hide only returns the slots, leaving the stored alliance in place. A null alliance or a null log
 * list yields an empty table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public class PeakednessBattleSituationRecordView : MonoBehaviour
	{
		[SerializeField]
		private UIScrollView _scrollView;
		[SerializeField]
		private UITable _table;
		[SerializeField]
		private GameObject _itemPrefab;
		
		private PeakednessBattleGroupAllianceData _groupAllianceData;
		/// <summary>
		/// Live rows keyed by their 0-based index in the alliance's event log list.
		/// </summary>
		private Dictionary<long, PeakednessBattleSituationRecordSlot> _itemDict = new Dictionary<long, PeakednessBattleSituationRecordSlot>();
		private GameObjectPool _itemPool = new GameObjectPool();
		
		public void Show(PeakednessBattleGroupAllianceData groupAllianceData)
		{
			_groupAllianceData = groupAllianceData;
			
			// The prefab is only a template for pooled rows, so it is kept hidden.
			_itemPrefab.SetActive(false);
			
			UpdateUI();
		}
		
		public void Hide()
		{
			ClearData();
		}
		
		private void UpdateUI()
		{
			ClearData();
			
			if (null != _groupAllianceData && null != _groupAllianceData.eventLogsDataList)
			{
				for (int i = 0; i < _groupAllianceData.eventLogsDataList.Count; ++i)
				{
					PeakednessBattleSituationRecordSlot slot = GenerateSlot();
					
					slot.SetData(_groupAllianceData, _groupAllianceData.eventLogsDataList[i]);
					
					_itemDict.Add(i, slot);
				}
			}
			
			Reposition();
		}
		
		private void ClearData()
		{
			foreach (KeyValuePair<long, PeakednessBattleSituationRecordSlot> pair in _itemDict)
			{
				GameObject go = pair.Value.gameObject;
				
				go.SetActive(false);
				
				_itemPool.Release(go);
			}
			
			_itemDict.Clear();
			
			_itemPool.Clear();
		}
		
		private void Reposition()
		{
			// The table is repositioned at once instead of waiting for its own update. The scroll
			// view is then reset so it sees the new content size.
			_table.repositionNow = true;
			
			_table.Reposition();
			
			_scrollView.ResetPosition();
		}
		
		/// <summary>
		/// Each row comes from the pool as a child of the table and is activated before its slot
		/// component is returned.
		/// </summary>
		private PeakednessBattleSituationRecordSlot GenerateSlot()
		{
			_itemPool.Initialize(_itemPrefab, _table.gameObject);
			
			_itemPrefab.SetActive(false);
			
			GameObject go = _itemPool.AddChild(_table.gameObject);
			
			go.SetActive(true);
			
			PeakednessBattleSituationRecordSlot slot = go.GetComponent<PeakednessBattleSituationRecordSlot>();
			
			return slot;
		}
	}
}

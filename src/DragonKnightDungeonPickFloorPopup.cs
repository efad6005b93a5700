/*
 * Lists the floors a player may start a new dungeon run from and returns the chosen floor through
 * the caller's callback. OnShow derives how many floors to offer from the deepest level reached.
 * UpdateUI builds one pooled renderer per floor and subscribes to its pick event, and ClearData
 * unsubscribes before releasing each renderer. The enter button stays disabled until a floor above
 * zero has been picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class DragonKnightDungeonPickFloorPopup : UI.Popup
{
	public class Parameter : UI.Popup.PopupParameter
	{
		public long currentDungeonLevel;
		public Action<int> onPickButtonPressed;
	}

	public UIButton dungeonEnterButton;
	public UIScrollView scrollView;
	public UITable table;
	public GameObject itemPrefab;
	public GameObject itemRoot;

	private int _pickedDungeonFloor;
	private long _currentDungeonLevel;
	private long _ablePickDungeonCount;
	private Action<int> _onPickButtonPressed;
	private Dictionary<int, DungeonFloorPickItemRenderer> _itemDict = new Dictionary<int, DungeonFloorPickItemRenderer>();
	private GameObjectPool _itemPool = new GameObjectPool();
	
	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			_currentDungeonLevel = parameter.currentDungeonLevel;
			_onPickButtonPressed = parameter.onPickButtonPressed;
		}

		// One start floor is offered per ten levels: a level of 25 gives (24 / 10) + 1 = 3, and a
		// level of 10 gives 1.
		_ablePickDungeonCount = ((_currentDungeonLevel - 1) / 10) + 1;
		
		_itemPool.Initialize(itemPrefab, itemRoot);
		
		UpdateUI();
	}

	#region UI Events
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnEnterBtnPressed()
	{
		// Closes first, then hands the picked floor to the callback, which in the entry popup
		// sends the enter request.
		OnCloseBtnPressed();
		if (_onPickButtonPressed != null)
		{
			_onPickButtonPressed(_pickedDungeonFloor);
		}
	}
	#endregion

	private void UpdateUI()
	{
		ClearData();
		for (int i = 1; i <= _ablePickDungeonCount; ++i)
		{
			// Floor numbers step by ten starting at 1, so i = 1, 2, 3 gives floors 1, 11, 21.
			int floor = ((i - 1) * 9) + i;
			DungeonFloorPickItemRenderer titleItem = CreateItemRenderer(floor);
			_itemDict.Add(i, titleItem);
		}
		
		Reposition();
		UpdateEnterButtonStatus();
	}

	private void UpdateEnterButtonStatus()
	{
		dungeonEnterButton.isEnabled = _pickedDungeonFloor > 0;
	}

	private void CheckFloorPickedStatus()
	{
		foreach (var item in _itemDict)
		{
			item.Value.UpdateFloorPickStatus(false);
		}
	}

	#region Event Methods

	private void OnDungeonFloorPicked(int dungeonFloor, bool picked)
	{
		// Every renderer is told to clear its pick state before the new pick is stored. An unpick
		// event leaves the last picked floor in place.
		CheckFloorPickedStatus();

		if (picked)
		{
			_pickedDungeonFloor = dungeonFloor;
		}

		UpdateEnterButtonStatus();
	}

	#endregion

	#region Logic Methods

	private DungeonFloorPickItemRenderer CreateItemRenderer(int dungeonFloor)
	{
		GameObject obj = _itemPool.AddChild(table.gameObject);
		obj.SetActive(true);
		DungeonFloorPickItemRenderer itemRenderer = obj.GetComponent<DungeonFloorPickItemRenderer>();
		itemRenderer.SetData(dungeonFloor);
		itemRenderer.onDungeonFloorPicked += OnDungeonFloorPicked;
		return itemRenderer;
	}

	private void ClearData()
	{
		foreach (var item in _itemDict)
		{
			item.Value.onDungeonFloorPicked -= OnDungeonFloorPicked;
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_itemDict.Clear();
		_itemPool.Clear();
	}

	private void Reposition()
	{
		table.repositionNow = true;
		table.Reposition();
		scrollView.ResetPosition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}

	#endregion
}

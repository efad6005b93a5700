/*
 * Rally time popup without the super rally choice. ShowPopup shows the first setTimerCount of six
 * time slots, fills the warning and description texts and marks the given index. The OnTimeNClick
 * handlers move the mark, and OnSetButtonClick passes the chosen index to onSetTime and hides the
 * popup.
 */
using System;
using UnityEngine;
using UI;

public class RallyAllocTimePopupWithoutSuperRally : MonoBehaviour
{
	protected struct Data
	{
		public int timeIndex;
	}

	[Serializable]
	protected class Panel
	{
		public const int MAX_TOGGLE_COUNT = 6;
		public UILabel warningLabel;
		public UILabel description;
		public UIButton BT_cancel;
		public UIButton BT_set;

		public Transform[] checkersContainers = new Transform[MAX_TOGGLE_COUNT];
		public UISprite[] checkers = new UISprite[MAX_TOGGLE_COUNT];
	}

	public void ShowPopup(int index = 0, int setTimerCount = 4)
	{
		gameObject.SetActive(true);
		//清理并创建数个闹钟
		for (int i = 0; i < setTimerCount && i < Panel.MAX_TOGGLE_COUNT; ++i)
		{
			panel.checkersContainers[i].gameObject.SetActive(true);
		}
		//清理已使用闹钟池.
		for (int i = setTimerCount; i < Panel.MAX_TOGGLE_COUNT; i++)
		{
			panel.checkersContainers[i].gameObject.SetActive(false);
		}

		data.timeIndex = index;
		panel.warningLabel.text = Utils.XLAT("war_rally_time_description");
		panel.description.text = Utils.XLAT("war_rally_benefit_description");
		ClearToggle();
		// index must lie between 0 and 5, since it indexes checkers directly.
		panel.checkers[data.timeIndex].gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void ClickToggle(int i)
	{
		// Hides the old mark, then stores i as the choice and shows its mark.
		panel.checkers[data.timeIndex].gameObject.SetActive(false);
		panel.checkers[data.timeIndex = i].gameObject.SetActive(true);
	}

	private void ClearToggle()
	{
		for (int i = 0; i < Panel.MAX_TOGGLE_COUNT; ++i)
		{
			panel.checkers[i].gameObject.SetActive(false);
		}
	}

	public void OnTime0Click() { ClickToggle(0); }
	public void OnTime1Click() { ClickToggle(1); }
	public void OnTime2Click() { ClickToggle(2); }
	public void OnTime3Click() { ClickToggle(3); }
	public void OnTime4Click() { ClickToggle(4); }
	public void OnTime5Click() { ClickToggle(5); }

	public void OnCancelButtonClick()
	{
		UIManager.inst.CloseDlg();
	}
	public void OnSetButtonClick()
	{
		if (onSetTime != null)
		{
			onSetTime(data.timeIndex);
		}
		// The popup hides even when no onSetTime handler is attached.
		gameObject.SetActive(false);
	}

	public System.Action<int> onSetTime;

	[SerializeField]
	private Panel panel;

	private Data data = new Data();
}

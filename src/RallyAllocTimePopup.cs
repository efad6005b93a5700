/*
 * Popup for choosing one of up to six rally times, with an optional super rally choice whose gold
 * price comes from game config. ShowPopup shows the first setTimerCount time slots and marks the
 * given index, and the OnTimeNClick handlers move the mark. OnSetButtonClick reports the chosen
 * index and rally type through onNewSetTime and then hides the popup.
 */
using System;
using UnityEngine;
using UI;

public class RallyAllocTimePopup : MonoBehaviour
{
	public const int RALLY_TYPE_NOMARL = 0;
	public const int RALLY_TYPE_SUPER = 1;

	protected struct Data
	{
		public int timeIndex;
	}

	[Serializable]
	protected class Panel
	{
		public const int MAX_TOGGLE_COUNT = 6;
		public UIButton BT_cancel;
		public UIButton BT_set;

		public GameObject GO_superRally;
		public UILabel superRallyPrice;
		public UIButton superRally;
		public UILabel warning;
		public UILabel description;
		public UISprite superRallySelected;

		public Transform[] checkersContainers = new Transform[MAX_TOGGLE_COUNT];
		public UISprite[] checkers = new UISprite[MAX_TOGGLE_COUNT];
	}

	public void ShowPopup(int index = 0, int setTimerCount = 4)
	{
		gameObject.SetActive(true);
		panel.warning.text = Utils.XLAT("war_rally_time_description");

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
		ClearToggle();
		panel.checkers[data.timeIndex].gameObject.SetActive(true);
	}

	public void ShowSuperRally(bool show)
	{
		if (show)
		{
			panel.GO_superRally.gameObject.SetActive(true);
			// While the super rally panel is shown, it takes the place of the plain set button.
			panel.BT_set.gameObject.SetActive(false);

			GameConfigInfo superRallyGoldCost = ConfigManager.inst.DB_GameConfig.GetData("super_rally_gold_cost");
			// Without a config entry, the price shown is int.MaxValue.
			int goldPrice = int.MaxValue;
			if (superRallyGoldCost != null)
			{
				goldPrice = superRallyGoldCost.ValueInt;
			}

			panel.superRallyPrice.text = goldPrice.ToString();
			panel.description.text = Utils.XLAT("war_rally_benefit_description");
		}
		else
		{
			panel.GO_superRally.gameObject.SetActive(false);
			panel.BT_set.gameObject.SetActive(true);
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void ClickToggle(int i)
	{
		// Unmarks the previous choice, then stores i as the choice and marks it in one expression.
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
		if (onNewSetTime != null)
		{
			// The second argument is 1 when the super rally box is shown and ticked, otherwise 0.
			onNewSetTime(data.timeIndex, (_check && panel.GO_superRally.activeSelf) ? RALLY_TYPE_SUPER : RALLY_TYPE_NOMARL);
		}
		gameObject.SetActive(false);
	}

	public System.Action<int> onSetTime;
	public System.Action<int, int> onNewSetTime;

	public void OnSuperRallyCheck()
	{
		// _check only counts in OnSetButtonClick while the super rally panel is active.
		_check = !_check;
		panel.superRallySelected.gameObject.SetActive(_check);
	}

	private bool _check = false;

	[SerializeField]
	private Panel panel;

	private Data data = new Data();
}

/*
 * Shows the tower entry dialog: the localized title, the tower coin's icon and count, the current
 * and best levels, countdowns for two jobs, and an enter button whose text depends on whether a
 * tower is in progress. OnOpen registers four handlers (climb response, tower-over message,
 * per-second tick, item changes), and OnClose removes the same four, so the two lists must stay
 * paired. Entering is deferred. A button click or a successful climb response sets _requestEnter,
 * and the next second tick clears it and calls EnterTower, which closes the dialog and sends the
 * enter request.
 */
using UnityEngine;
using I2.Loc;
using UI;
using DB;

public class MerlinTowerDlg : Dialog
{
	private const string TITLE = "tower_name";
	private const string ENTER_TOWER = "tower_enter_button";
	private const string CONTINUE_EXPLORING = "dragon_knight_uppercase_continue_exploring";

	public UILabel title;
	public UILabel redeem;
	public UILabel enterTower;
	public UITexture currencyIcon;
	public UILabel currencyCount;
	public UILabel labelCurrentLevel;
	public UILabel labelMaxLevel;

	public GameObject rootLeftTime;
	public UILabel labelLeftTime;

	public GameObject rootGatherLeftTime;
	public UILabel labelGatherLeftTime;

	private UserMerlinTowerData userData;
	private bool _requestEnter;

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		// Cleared on each open so a flag left from an earlier session cannot trigger an entry on
		// the first tick.
		_requestEnter = false;
		// This snapshot is read only by UpdateEnterBtnState. UpdateTimes and UpdateUI read the
		// payload again each time they run.
		userData = MerlinTowerPayload.Instance.UserData;
		RequestManager.inst.AddObserver ("magicTower:climbTower", this.OnClimbResponse);
		MessageHub.inst.GetPortByAction ("magic_tower_over").AddEvent (OnMerlinTowerOver);
		Oscillator.Instance.secondEvent += OnSecondeTick;
		DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;

		UpdateUI ();
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		// Each removal here matches one registration in OnOpen. If one is left out, its handler
		// keeps running against a closed dialog.
		RequestManager.inst.RemoveObserver ("magicTower:climbTower", this.OnClimbResponse);
		MessageHub.inst.GetPortByAction ("magic_tower_over").RemoveEvent (OnMerlinTowerOver);
		Oscillator.Instance.secondEvent -= OnSecondeTick;
		DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
	}

	protected void OnMerlinTowerOver (object data)
	{
		UpdateUI ();
	}

	void OnSecondeTick (int delta)
	{
		UpdateTimes ();

		if (_requestEnter)
	    {
	        // The flag is cleared before entering so that a later tick cannot enter a second time.
	        _requestEnter = false;
	        EnterTower();
	    }
	}

	private void UpdateTimes ()
	{
		UserMerlinTowerData userData = MerlinTowerPayload.Instance.UserData;
		if(userData != null)
		{
			// If a mineFieldJobId or mineJobId job is not found, its row stays visible and the
			// label keeps its previous text.
			if(userData.IsInKingdom)
			{
				rootLeftTime.SetActive(true);
				JobHandle job = JobManager.Instance.GetJob(userData.mineFieldJobId);
				if(job != null)
				{
					labelLeftTime.text = Utils.FormatTime(job.LeftTime(), false, false, true);
				}
			}
			else
			{
				rootLeftTime.SetActive(false);
			}

			if(userData.mineJobId != 0)
			{
				rootGatherLeftTime.SetActive(true);
				JobHandle job = JobManager.Instance.GetJob(userData.mineJobId);
				if(job != null)
				{
					labelGatherLeftTime.text = Utils.FormatTime(job.LeftTime(), false, false, true);
				}
			}
			else
			{
				rootGatherLeftTime.SetActive(false);
			}
		}
	}

	private void UpdateUI ()
	{
		title.text = ScriptLocalization.Get(TITLE);

		UpdateCurrency ();
		UpdateEnterBtnState ();
		UpdateTimes ();

		UserMerlinTowerData userData = MerlinTowerPayload.Instance.UserData;
		if(userData != null && userData.CurrentTowerMainInfo != null)
		{
			labelCurrentLevel.text = userData.CurrentTowerMainInfo.Level.ToString();
		}
		else
		{
			labelCurrentLevel.text = "-";
		}
		long maxLevel = MerlinTowerPayload.Instance.MaxHistoryLevel;
		// A best level of 0 or below shows "-". For example, 12 shows "12".
		labelMaxLevel.text = maxLevel > 0 ? maxLevel.ToString() : "-";
	}

	private void UpdateEnterBtnState()
	{
		// A towerId of 0 means no tower run is in progress, so the button reads as enter instead
		// of continue.
		if(userData == null ||  userData.towerId == 0)
			enterTower.text = ScriptLocalization.Get(ENTER_TOWER);
		else
			enterTower.text = ScriptLocalization.Get(CONTINUE_EXPLORING);
	}

	void OnItemDataChanged(long id)
	{
		UpdateCurrencyCount();
	}

	void UpdateCurrencyCount()
	{
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");
		long count = ItemBag.Instance.GetItemCount(itemInfo.internalId);
		currencyCount.text = Utils.FormatThousands(count.ToString());
		// The count turns red only at zero or below. For example, 0 shows a red "0".
		currencyCount.color = count > 0 ? Color.white : Color.red;
	}

	public void OnViewRankBtnClicked()
	{
		UIManager.inst.OpenDlg("MerlinTower/MerlinTowerRankDlg");
	}

	public void OnRedeemBtnClicked()
	{
		// Opens the shared store dialog with the tower shop group, priced in the tower coin.
		DungeonAncientStoreDialog.Parameter param = new DungeonAncientStoreDialog.Parameter();
		param.group = "magic_tower_shop";
		param.currency = "item_magic_tower_coin_1";
		UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", param);
	}

	void UpdateCurrency()
	{
		UpdateCurrencyCount();
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");

		BuilderFactory.Instance.HandyBuild(currencyIcon, itemInfo.ImagePath);

		redeem.text = ScriptLocalization.Get("trial_exchange_button");
	}

	public void OnEnterTowerBtnClicked()
	{
		// With no run in progress, this only sends a climb request for the level-1 tower. Entry
		// waits for a successful OnClimbResponse. If no level-1 entry exists, nothing happens.
		if(MerlinTowerPayload.Instance.UserData == null || MerlinTowerPayload.Instance.UserData.towerId == 0)
		{
			MagicTowerMainInfo firstMainInfo = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(1);
			if(firstMainInfo != null)
			{
				MerlinTowerPayload.Instance.SendClaimbTowerRequest(firstMainInfo.internalId);
			}
		}
		else
		{
			// An existing run is entered on the next second tick rather than immediately.
			_requestEnter = true;
		}
	}

	public void OnClimbResponse(string portType, bool result)
	{
		// Sets the flag only when the climb succeeded, so the tower is entered on the next tick.
		if (result)
			_requestEnter = true;
	}

	protected void EnterTower ()
	{
		UIManager.inst.CloseDlg (null);
		MerlinTowerFacade.RequestEnter (false, 0);
	}
}

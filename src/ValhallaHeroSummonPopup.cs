/*
 * Lets the player pick one hero from the alliance celebration config and request a summon. OnOpen
 * loads the config list and builds one slot per entry. It subscribes OnHeroSeletedHandler to each
 * slot so that only one stays highlighted. The summon button checks that the player is the
 * alliance creator or an R4 member and that a hero is picked, then asks for confirmation.
 * Accepting sends the summon request with the picked hero's internalId and closes all popups.
 * OnClose unsubscribes from the slots and destroys them.
 */
using UI;
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class ValhallaHeroSummonPopup : Popup
{
	private const string HERO_SUMMON = "alliance_summon_hero_button";
	private const string NOT_SELECT_TOAST = "toast_alliance_summon_not_chosen";
	private const string SUMMON_CONDITION_TOAST = "toast_alliance_summon_level_too_low";
	private const string CONFIRMATION_TOAST = "alliance_summon_hero_confirm_description";
	private const string CANNOT_CHANGE = "alliance_hero_chest_rewards_description";

	public UILabel title;
	public UILabel condition;
	public UILabel summonLabel;
	public UITable table;
	public UIScrollView scrollView;
	public GameObject heroSlot;

	private List<ValhallaAllianceCelebrationMainInfo> datas;
	/// <summary>
	/// The highlighted slot, and the hero that gets summoned; it is null until the first click.
	/// </summary>
	private ValhallaHeroSlotRender currentSeleted;
	private ValhallaHeroSlotRender nextToSelect;
	private List<ValhallaHeroSlotRender> renders = new List<ValhallaHeroSlotRender>();

	/// <summary>
	/// True when the player's uid equals the alliance creatorId; this reads
	/// PlayerData.inst.allianceData, so that data must be present.
	/// </summary>
	private bool isAllianceLeader {
		get {
			bool isOwner = false;
			isOwner = PlayerData.inst.allianceData.creatorId == PlayerData.inst.uid;
			return isOwner;
		}
	}

	private bool isR4Member {
		get { return PlayerData.inst.isAllianceR4Member; }
	}

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		InitData ();
		UpdateUI ();
	}

	void InitData ()
	{
		datas = ConfigManager.inst.DB_AllianceCelebrationMain.GetDatas ();
		if (datas.Count == 0) {
			return;
		}
	}

	void UpdateUI ()
	{
		title.text = ScriptLocalization.Get (HERO_SUMMON, true);
		summonLabel.text = ScriptLocalization.Get (HERO_SUMMON, true);
		condition.text = ScriptLocalization.Get (CANNOT_CHANGE, true);
		UpdateHeros ();
	}

	private void UpdateHeros ()
	{
		if (datas.Count > 0) {
			for (int i = 0; i < datas.Count; i++) {
				GameObject go = GameObject.Instantiate (heroSlot);
				go.transform.parent = table.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.SetActive (true);
				ValhallaHeroSlotRender render = go.GetComponent<ValhallaHeroSlotRender> ();
				render.OnHeroSelectHandler += OnHeroSeletedHandler;
				render.FeedData (datas [i]);
				renders.Add (render);
			}
		}
		table.repositionNow = true;
		scrollView.ResetPosition ();
	}

	void OnHeroSeletedHandler (ValhallaHeroSlotRender render)
	{
		// Example: with slot A highlighted, clicking B un-highlights A and highlights B, while
		// clicking A again changes nothing. A pick can be moved but never cleared by clicking.
		nextToSelect = render;
		if (null == currentSeleted) {
			currentSeleted = nextToSelect;
			currentSeleted.Select = true;
		} else {
			if (currentSeleted != nextToSelect) {
				currentSeleted.Select = false;
				currentSeleted = nextToSelect;
				currentSeleted.Select = true;
			}
		}
	}

	public void OnCloseBtnClicked ()
	{
		UIManager.inst.ClosePopup (ID);
	}

	private bool IsSatisfied ()
	{
		bool isSatisfied = true;
		// Example: an R4 member who is not the creator passes, and the creator passes without R4
		// rank. Any other player gets the level-too-low toast.
		isSatisfied = isAllianceLeader || isR4Member;
		return isSatisfied;
	}

	public void OnSummonBtnClicked ()
	{
		// Rank is checked before the pick, so a player without rank sees the rank toast even when
		// no hero is picked.
		if (IsSatisfied ()) {
			if (null != currentSeleted) {
				ShowConfirmBox ();
			} else {
				UIManager.inst.toast.Show (ScriptLocalization.Get (NOT_SELECT_TOAST, true));
			}
		} else {
			UIManager.inst.toast.Show (ScriptLocalization.Get (SUMMON_CONDITION_TOAST, true));
		}
	}

	private void ShowConfirmBox ()
	{
		MessageBoxWith2Buttons.Parameter confirmParam = new MessageBoxWith2Buttons.Parameter ();
		confirmParam.title = Utils.XLAT ("id_uppercase_confirm");
		confirmParam.yes = Utils.XLAT ("id_uppercase_okay");
		confirmParam.no = Utils.XLAT ("id_uppercase_cancel");
		confirmParam.content = Utils.XLAT (CONFIRMATION_TOAST);
		confirmParam.noCallback = null;
		// currentSeleted is read when Yes is pressed, not when the box opens. CloseAllPopup then
		// closes this popup along with the confirmation.
		confirmParam.yesCallback = () => {
			ValhallaPayload.Instance.SendHeroSummonRequest (null, currentSeleted.Data.internalId);
			UIManager.inst.CloseAllPopup ();
		};

		UIManager.inst.OpenPopup ("MessageBoxWith2Buttons", confirmParam);
	}

	void ClearData ()
	{
		for (int i = 0; i < renders.Count; i++) {
			// Each slot is unsubscribed before it is destroyed, and its own ClearData removes the
			// reward icons it created.
			renders [i].OnHeroSelectHandler -= OnHeroSeletedHandler;
			renders [i].transform.parent = null;
			renders [i].gameObject.SetActive (false);
			renders [i].ClearData ();
			GameObject.Destroy (renders[i].gameObject);
		}
		renders.Clear ();
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		ClearData ();
	}
}

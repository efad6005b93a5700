/*
 * Two dialogs for marches and rallies aimed at the player. WatchtowerDlg keeps one row per
 * WatchtowerUtilities entity, rebuilding on onChanged while shown, and asks the server for each
 * row's owner info. A row's detail button requests the full detail and opens WatchtowerDetailDlg
 * with it. That dialog turns the hashtable into a ScoutReportContent in OnOpen, fills its sections
 * in OnShow, and releases spawned rewards and resets sections in OnHide.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class WatchtowerReport
{
	public ScoutReportContent payload;
}

public class WatchtowerDetailDlg : Dialog
{
	private ScoutReportContent src;
	private string troopType;

	public UILabel title;
	public UIScrollView sv;
	public UISprite underline;

	public UILabel tarname;
	public UILabel tarpos;
	public UILabel tarpower;
	public UITexture taricon;

	public GameObject resGroup;
	public ItemInfo resreward;

	public GameObject troopdetailGroup;
	public GameObject troopdetailContent;

	public GameObject boostGroup;
	public GameObject boostContent;

	public GameObject playerinfo;
	public UILabel upgradeinfo;

	private List<GameObject> pool = new List<GameObject>();
	public float gapX = 100f;

	/// <summary>
	/// Carries the detail hashtable from the server and the string shown as the dialog title.
	/// </summary>
	public class Parameter : DialogParameter
	{
		public System.Collections.Hashtable hashtable;

		public string type;
	}

	private void Init()
	{
		// A report without user_name shows only the upgrade notice. Player info, resources and
		// troop details are hidden and nothing else is filled.
		if (src.user_name == null)
		{
			upgradeinfo.gameObject.SetActive(true);
			playerinfo.SetActive(false);
			resGroup.SetActive(false);
			troopdetailGroup.SetActive(false);
			return;
		}
		upgradeinfo.gameObject.SetActive(false);
		playerinfo.SetActive(true);
		resGroup.SetActive(true);
		troopdetailGroup.SetActive(true);
		List<ItemInfo.Data> rewards = new List<ItemInfo.Data>();
		src.SummarizeResourceReward(ref rewards);
		title.text = troopType;
		// With no acronym the tag is null, and adding null to a string adds nothing, so the name
		// shows bare; acronym "X" with name "Y" gives "(X)Y".
		string allianceTag = (src.acronym != null) ? ("(" + src.acronym + ")") : null;
		tarname.text = allianceTag + src.user_name;
		tarpos.text = MapUtils.GetCoordinateString(src.k, src.x, src.y);
		tarpower.text = src.power;
		long portraitId = 0L;
		DB.DatabaseTools.UpdateData(src.portrait, ref portraitId);
		CustomIconLoader.Instance.requestCustomIcon(taricon, DB.UserData.GetPortraitIconPath(portraitId), src.icon, false);
		LordTitlePayload.Instance.ApplyUserAvator(taricon, src.lord_title, 1);
		// Sized after the coordinate text is set, so the underline matches that label's width.
		underline.width = tarpos.width;
		if (rewards.Count == 0)
		{
			resGroup.SetActive(false);
		}
		else
		{
			resGroup.SetActive(true);
			List<Vector3> listPos = new List<Vector3>(rewards.Count);
			// ArrangePosition gets the template's position, the reward count and gapX as x
			// spacing, and fills listPos. The loop reads rewards[i], so listPos must not hold more
			// entries than rewards. Each spawned copy goes into pool so Reset can release it.
			Utils.ArrangePosition(resreward.transform.localPosition, rewards.Count, gapX, 0f, ref listPos);
			for (int i = 0; i < listPos.Count; i++)
			{
				GameObject rewardGo = PrefabManagerEx.Instance.Spawn(resreward.gameObject, resreward.transform.parent);
				pool.Add(rewardGo);
				rewardGo.transform.localPosition = listPos[i];
				rewardGo.GetComponent<ItemInfo>().SeedData(rewards[i]);
			}
		}
		// Without troops neither the troop nor the boost section shows, and the method returns
		// before ArrangeLayout runs.
		if (src.troops == null)
		{
			troopdetailGroup.SetActive(false);
			boostGroup.SetActive(false);
			HideTemplate(hide: true);
			return;
		}
		DefendTroopDetail marchDetail = null;
		if (src.troops.TryGetValue("march", out marchDetail))
		{
			troopdetailGroup.SetActive(true);
			DefendInfo.Data troopData = new DefendInfo.Data();
			marchDetail.SummarizeDefendTroop(ref troopData);
			DefendInfo troopInfo = troopdetailGroup.GetComponent<DefendInfo>();
			troopInfo.SeedData(I2.Loc.ScriptLocalization.Get("scout_report_section_uppercase_troops"), troopData);
			// Hooked to the section's toggle so the boost section is moved again when the troop
			// section changes size.
			troopInfo.toggleDefendInfo += ArrangeLayout;
		}
		else
		{
			troopdetailGroup.SetActive(false);
		}
		if (src.battle_boost != null)
		{
			boostGroup.SetActive(true);
			DefendInfo.Data boostData = new DefendInfo.Data();
			src.SummarizeDefendBoost(ref boostData);
			DefendInfo boostInfo = boostGroup.GetComponent<DefendInfo>();
			boostInfo.SeedData(I2.Loc.ScriptLocalization.Get("scout_report_section_uppercase_boostdetails"), boostData);
			boostInfo.toggleDefendInfo += ArrangeLayout;
		}
		else
		{
			boostGroup.SetActive(false);
		}
		ArrangeLayout();
		HideTemplate(hide: true);
	}

	public void OnBackBtnPressed()
	{
		UIManager.inst.BackToPreDlg();
	}

	public void GotoTarget()
	{
		long kingdomId = 0L;
		DB.DatabaseTools.UpdateData(src.k, ref kingdomId);
		// The jump happens only when MapUtils.CanGotoTarget accepts the kingdom; otherwise a toast
		// says the target is in a different kingdom.
		if (MapUtils.CanGotoTarget(kingdomId))
		{
			// From city mode the city camera is hidden and the game switches to PVP mode first.
			// The target coordinate is then left in PVPMap.PendingGotoRequest and the dialog
			// closes.
			if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
			{
				UIManager.inst.cityCamera.gameObject.SetActive(value: false);
				GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
			}
			long k = 0L;
			long x = 0L;
			long y = 0L;
			DB.DatabaseTools.UpdateData(src.k, ref k);
			DB.DatabaseTools.UpdateData(src.x, ref x);
			DB.DatabaseTools.UpdateData(src.y, ref y);
			PVPMap.PendingGotoRequest = new Coordinate(k, x, y);
			UIManager.inst.CloseDlg();
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
		}
	}

	private void ArrangeLayout()
	{
		// When resources are hidden, the troop section takes the resource section's place.
		if (troopdetailGroup.activeSelf && !resGroup.activeSelf)
		{
			troopdetailGroup.transform.localPosition = resGroup.transform.localPosition;
		}
		// The boost section sits just below the troop section: troop y minus the height of its
		// widget bounds. A y of 200 with a height of 150 puts the boost section at 50.
		if (boostGroup.activeSelf)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(troopdetailGroup.transform);
			float y = troopdetailGroup.transform.localPosition.y - bounds.size.y;
			Vector3 localPosition = boostGroup.transform.localPosition;
			localPosition.y = y;
			boostGroup.transform.localPosition = localPosition;
		}
	}

	private void Reset()
	{
		sv.ResetPosition();
		HideTemplate(hide: false);
		foreach (GameObject item in pool)
		{
			item.transform.parent = null;
			PrefabManagerEx.Instance.Destroy(item);
		}
		pool.Clear();
		troopdetailGroup.GetComponent<DefendInfo>().Reset();
		boostGroup.GetComponent<DefendInfo>().Reset();
		resGroup.SetActive(false);
		troopdetailGroup.SetActive(false);
		boostGroup.SetActive(false);
	}

	private void HideTemplate(bool hide)
	{
		resreward.gameObject.SetActive(!hide);
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter parameter = orgParam as Parameter;
		// The hashtable is written to JSON and read back as ScoutReportContent so its fields can
		// be used by name.
		string jsonStr = Utils.Object2Json(parameter.hashtable);
		src = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<ScoutReportContent>(jsonStr);
		troopType = parameter.type;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Init();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		Reset();
	}
}

/// <summary>
/// The watchtower ("Watchtower/WatchtowerDlg"): a row for each march or rally aimed at the player
/// (WatchtowerUtilities), with its owner as the server tells it; a row's details open in
/// WatchtowerDetailDlg.
/// </summary>
public class WatchtowerDlg : Dialog
{
	public PlayerWithMarchInfoComponent itemTemplate;
	public UIGrid grid;

	private List<PlayerWithMarchInfoComponent> rows = new List<PlayerWithMarchInfoComponent>();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		itemTemplate.gameObject.SetActive(false);
		// Subscribing here and unsubscribing in OnHide keeps Refresh from rebuilding rows while
		// the dialog is hidden.
		WatchtowerUtilities.onChanged += Refresh;
		Refresh();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		WatchtowerUtilities.onChanged -= Refresh;
		Clear();
	}

	private void Refresh()
	{
		Clear();
		foreach (WatchEntity entity in WatchtowerUtilities.Entities)
		{
			GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate.gameObject);
			go.SetActive(true);
			PlayerWithMarchInfoComponent row = go.GetComponent<PlayerWithMarchInfoComponent>();
			row.SetData(entity);
			rows.Add(row);
			// Marches and rallies are looked up under different request keys. The same key and id
			// are sent again by OnDetail.
			string key = entity.m_Type == WatchEntity.EntityType.March ? "march_id" : "rally_id";
			MessageHub.inst.GetPortByAction("PVP:getIncomingMarchOwnerDefaultInfo").SendRequest(Utils.Hash(key, entity.m_Id), (bool ok, object data) =>
			{
				// A reply can arrive after Refresh or OnHide has replaced the rows, so it is
				// applied only to a row still in rows. The detail button is wired only once owner
				// info has arrived.
				if (ok && row != null && rows.Contains(row))
				{
					row.FeedData<PlayerWithMarchInfoComponentData>(data as System.Collections.Hashtable);
					EventDelegate.Set(row.detailBtn.onClick, () => OnDetail(key, entity.m_Id, row.purpose));
				}
			}, true);
		}
		grid.Reposition();
	}

	private void OnDetail(string key, long id, string purpose)
	{
		MessageHub.inst.GetPortByAction("PVP:getIncomingMarchDetail").SendRequest(Utils.Hash(key, id), (bool ok, object data) =>
		{
			if (ok)
			{
				UIManager.inst.OpenDlg("Watchtower/WatchtowerDetailDlg", new WatchtowerDetailDlg.Parameter
				{
					hashtable = data as System.Collections.Hashtable,
					type = purpose
				}, true, true, true);
			}
		}, true);
	}

	private void Clear()
	{
		foreach (PlayerWithMarchInfoComponent row in rows)
		{
			row.Dispose();
			row.gameObject.SetActive(false);
			Destroy(row.gameObject);
		}
		rows.Clear();
	}
}

/*
 * Shows one march's troops grouped by class, plus its dragon when the march carries one. OnOpen
 * takes the march id, builds the view and subscribes to march data changes. Any change to the same
 * march triggers a full rebuild, and OnClose destroys the rows and unsubscribes. UpdateUI creates
 * one MarchTroopContainer for each troop class the march contains, in the fixed order infantry,
 * cavalry, ranged, class_artyfar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class MarchDetailPopUp : Popup {

	public DragonUIInfo dragon;
	public UILabel title;
	public UILabel troopsCount;
	public MarchTroopContainer troopPrefab;
	public UIScrollView scrollView;
	public UITable table;

	private List<MarchTroopContainer> items = new List<MarchTroopContainer>();

	private long marchId;

	public class Parameter : Popup.PopupParameter {
		public long marchId;
	}

	public class ParameterWithoutID : Popup.PopupParameter {
		public System.Collections.Hashtable troops;
	}

	public override void OnOpen (UIControler.UIParameter orgParam) {
		base.OnOpen(orgParam);
		// With any other parameter type, ParameterWithoutID included, the march id from the
		// previous open is kept.
		if (orgParam is Parameter) {
			Parameter param = orgParam as Parameter;
			marchId = param.marchId;
		}
		UpdateUI ();
		DBManager.inst.DB_March.onDataChanged += OnMarchDataChanged;
	}

	public override void OnClose (UIControler.UIParameter orgParam) {
		base.OnClose(orgParam);
		Clear ();
		DBManager.inst.DB_March.onDataChanged -= OnMarchDataChanged;
	}

	/// <summary>
	/// Rows are destroyed rather than pooled. Each container's Clear disposes its icon group first.
	/// </summary>
	private void Clear()
	{
		for (int i = 0; i < items.Count; i++) {
			MarchTroopContainer container = items[i];
			container.Clear();
			Destroy(container.gameObject);
		}

		this.items.Clear ();

		this.dragon.Clear ();
	}

	private void UpdateUI()
	{
		Clear ();

		DB.MarchData data = DBManager.inst.DB_March.Get (this.marchId);

		this.troopsCount.text = data.troopsInfo.totalCount.ToString ();
		this.title.text = I2.Loc.ScriptLocalization.Get ("march_info_title");

		NGUITools.SetActive (this.dragon.gameObject, data.withDragon);
		// The march type picks the dragon's paint style; types not listed fall back to attack.
		if (data.withDragon) {
			string painttype = string.Empty;
			switch(data.type){
			case DB.MarchData.MarchType.gather:
				painttype = "gather";
				break;
			case DB.MarchData.MarchType.encamp:
			case DB.MarchData.MarchType.city_attack:
			case DB.MarchData.MarchType.encamp_attack:
			case DB.MarchData.MarchType.gather_attack:  
			case DB.MarchData.MarchType.wonder_attack:
			case DB.MarchData.MarchType.rally_attack:
			case DB.MarchData.MarchType.rally:
				painttype = "attack";
				break;		
			case DB.MarchData.MarchType.monster_attack:
			case DB.MarchData.MarchType.world_boss_attack:
				painttype = "attack_monster";
				break;
			case DB.MarchData.MarchType.reinforce:
				painttype = "defend"; 
				break;
			default:
				painttype = "attack";
				break;
				
			}
			this.dragon.SetDragon(data.dragonId,painttype, (int)data.dragon.tendency, data.dragon.level,data.dragon.phantomEndTime);		
		}

        // Check reloads the march once per class. Each class that matches gets its own container,
        // which then filters the march's troops by that class.
        MarchTroopContainer item = null;
		if (this.Check (TroopType.class_infantry)) {
			item = GetItem();
			item.SetData(TroopType.class_infantry, marchId);
		}

		if (this.Check (TroopType.class_cavalry)) {
			item = GetItem();
			item.SetData(TroopType.class_cavalry, marchId);
		}

		if (this.Check (TroopType.class_ranged)) {
			item = GetItem();
			item.SetData(TroopType.class_ranged, marchId);
		}

		if (this.Check (TroopType.class_artyfar)) {
			item = GetItem();
			item.SetData(TroopType.class_artyfar, marchId);
		}

		scrollView.ResetPosition();
		table.Reposition ();
	}

	/// <summary>
	/// Change events for other marches are ignored.
	/// </summary>
	void OnMarchDataChanged(long marchID){
		if (marchId == marchID) {
			UpdateUI ();
		}
	}

	/// <summary>
	/// Returns true as soon as one troop id in the march maps to the given unit type, and false for
	/// a march with no matching troops.
	/// </summary>
	private bool Check(TroopType trooptype)
	{
		DB.MarchData data = DBManager.inst.DB_March.Get (this.marchId);
		foreach (string id in data.troopsInfo.troops.Keys) {
			Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
			if(info.GetUnitType() == trooptype)
			{
				return true;
			}
		}
		return false;
	}

	public MarchTroopContainer GetItem()
	{
		GameObject gameObject = NGUITools.AddChild(table.gameObject, troopPrefab.gameObject);
		MarchTroopContainer container = gameObject.GetComponent<MarchTroopContainer>();
		NGUITools.SetActive (gameObject, true);
		
		items.Add(container);
		
		return container;
	}

	public void OnCloseHandler()
	{
		UIManager.inst.ClosePopup (this.ID, null);
	}
}

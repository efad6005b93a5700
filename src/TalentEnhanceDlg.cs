/*
 * Shows one talent-tree node in a popup, in one of three modes: locked (lists the prerequisite
 * talents), level-up (current and next benefit, progress bars and spend buttons) or fully
 * levelled. OnShow reads the tree id from Parameter and calls Init, which picks the mode, fills
 * the labels and clones slot objects into pool. OnHide calls Reset, which destroys those clones.
 * OnSpendPoint and OnMaxSpendPoint send "Hero:activeSkill" with a list of talent internal ids and
 * disable both spend buttons. The response callback either closes the popup once the talent is at
 * max level, or runs Reset and then Init to rebuild with fresh values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class TalentEnhanceDlg : Popup
{
	/// <summary>
	/// Passed to OnShow; talentTreeId chooses which node Init shows and is kept in curtalentTreeId
	/// for every later lookup.
	/// </summary>
	public class Parameter : PopupParameter
	{
		public long talentTreeId;
	}
	public GameObject lockpart;
	public GameObject lvluppart;
	public GameObject fulllvlpart;

	public UILabel title;
	public UILabel des;
	public TalentSlot ts;
	public GameObject tspos;

	public UILabel curLevel;
	public UILabel nextLevel;
	public UILabel curBenefit;
	public UILabel incBenefit;
	public UISprite curBene;
	public UISprite incBene;
	public GameObject addPointBtn;
	public GameObject addMaxPointBtn;
	public UILabel fullLevel;
	public UILabel fullBenefit;
	public GameObject tspivot;
	public float gapX = 100;
	/// <summary>
	/// Set by Init: LOCK when prerequisites exist and none is owned, FULLLVL when the owned level
	/// equals the max level, LVLUP otherwise.
	/// </summary>
	public enum DLGType {
		LOCK,
		LVLUP,
		FULLLVL,
	}
	DLGType curType;
	long curTalentInternalId;
	/// <summary>
	/// Id of the next level, built as the tree's ID, "_" and the level number. Init sets it in
	/// LVLUP mode, and OnSpendPoint reads it, so Init must run before a spend.
	/// </summary>
	string nextlevelinternalid;
	/// <summary>
	/// Every slot clone Init makes goes here so that Reset can destroy it; without that, each
	/// rebuild would stack new clones on the old ones.
	/// </summary>
	List<GameObject> pool = new List<GameObject>();
	long curtalentTreeId;
	/// <summary>
	/// Pixel width of a benefit bar at the max-level benefit; a bar's width is its share of that
	/// benefit times this value.
	/// </summary>
	const int processMaxLength = 1265;
	/// <summary>
	/// Called with the max-level talent's internal id and its tree number when a spend request
	/// reaches max level. It fires right after the request is sent, not when the server replies.
	/// </summary>
	public Action<long, int> onTalentLvlUpFull;
	public void OnCloseBtnPressed()
	{
		UIManager.inst.CloseTopPopup();
	}

	void Init()
	{
		ConfigPlayerTalent playerTalentConfig = ConfigManager.inst.DB_PlayerTalent;
		var lockstate = true;
		// The requirement keys are string ids, parsed to long before the talent lookup.
		Requirements reqs = playerTalentConfig.GetRequirementsByTalentTreeId (curtalentTreeId);
		if (reqs.requires.Count == 0) {
			lockstate = false;
		}
		// The node unlocks if any one prerequisite is owned, not only when all of them are; with
		// no prerequisites it is unlocked already.
		foreach(var item in reqs.requires){
			long talentId = 0;
			DB.DatabaseTools.UpdateData(item.Key,out talentId);
			PlayerTalentInfo inf= playerTalentConfig.GetPlayerTalentInfo(talentId);
			var owned = DBManager.inst.DB_Talent.IsTalentOwned (inf.internalId);
			if (owned) {
				lockstate = false;
			}
		}

		PlayerTalentInfo curtalent = playerTalentConfig.GetCurrentLevelTalentByTalentTreeId(curtalentTreeId);  
		PlayerTalentInfo maxtalent = playerTalentConfig.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);

		var selfinfo = curtalent;
		// A null curtalent means no level is owned yet, so the max-level record stands in to
		// supply the internal id and the tree lookups.
		if (curtalent == null) {
			selfinfo = maxtalent;
		}

		curTalentInternalId = selfinfo.internalId;
		// type
		if (lockstate)
			curType = DLGType.LOCK;
		else {
			// FULLLVL needs an owned level. An unlocked node with no level owned falls to LVLUP
			// starting at level 0.
			if (curtalent != null && curtalent.level == maxtalent.level)
				curType = DLGType.FULLLVL;
			else
				curType = DLGType.LVLUP;
		}
		//name des
		title.text = maxtalent.Title_name;
		Dictionary<string, string> pas = new Dictionary<string, string>();
		pas.Add("active_time",maxtalent.ActiveTimeInMinutes.ToString());
		pas.Add("active_value",maxtalent.activeValue);
		pas.Add("cd_time",maxtalent.CdTimeInHour.ToString());
		if (maxtalent.benefit!=null && maxtalent.benefit.benefits!=null && maxtalent.benefit.benefits.Count>0) {
			foreach(var item in maxtalent.benefit.benefits.Values){
				// Only the first benefit value is shown, as a percent with one decimal: 0.1234
				// becomes 123.4, is cut to 123 and shows as "12.3%". Abs shows a negative benefit
				// as positive.
				pas.Add("benefit_value_1",string.Format("{0}%",(int)(Mathf.Abs(item)*1000)/10f));
				break;
			}
		}
		des.text = ScriptLocalization.GetWithPara(maxtalent.description,pas,true);
		//slots
		GameObject slotGo = Utils.DuplicateGOB (ts.gameObject,transform);
		TalentSlot talentslot = slotGo.GetComponent<TalentSlot> ();
		slotGo.transform.localPosition = tspos.transform.localPosition;
		talentslot.talentTreeId = curtalentTreeId;
		// The slot is display-only, so its collider is turned off and it can't be clicked.
		talentslot.ToggleBoxcollider (false);
		talentslot.hideTitle = true;
		pool.Add (slotGo);
		// All three parts are hidden first so that only the current mode's part is left showing
		// after a rebuild.
		lockpart.SetActive(false);
		lvluppart.SetActive(false);
		fulllvlpart.SetActive(false);
		if (curType == DLGType.LOCK) {
			lockpart.SetActive (true);
			// locked
			Dictionary<string, int> requires = reqs.requires;
			List<Vector3> poses = new List<Vector3> ();
			// Fills poses with one position per prerequisite, spaced gapX apart from the pivot;
			// count indexes it in the same order.
			Utils.ArrangePosition (tspivot.transform.localPosition, requires.Count, gapX, 0, out poses);
			int count = 0;
			foreach (var item in requires) {
				GameObject tsobj = Utils.DuplicateGOB (ts.gameObject, tspivot.transform.parent);
				tsobj.transform.localPosition = poses [count];
				//get inf
				long talentId = 0;
				DB.DatabaseTools.UpdateData(item.Key,out talentId);
				PlayerTalentInfo inf= playerTalentConfig.GetPlayerTalentInfo(talentId);
				TalentSlot tsScript=tsobj.GetComponent<TalentSlot>();
				tsScript.talentTreeId = inf.talentTreeInternalId;
				tsScript.ToggleBoxcollider(false);
				tsScript.hideTitle = true;
				// Each prerequisite slot shows the level of the required talent.
				tsScript.panel.talentLevel.text = ScriptLocalization.Get("id_lv", true)+inf.level;
				pool.Add (tsobj);
				count++;
			}
		}else if(curType == DLGType.LVLUP){
			//lvluppart
			lvluppart.SetActive(true);
			var curtreeid = selfinfo.ID;
			//level 
			int level = 0;
			// The level stays 0 when none is owned, so the labels read level 0 and level 1.
			if (curtalent != null)
				level = playerTalentConfig.GetPlayerTalentInfo (curtreeid).level;
			curLevel.text = ScriptLocalization.Get ("id_lv", true)+level;
			nextLevel.text = ScriptLocalization.Get ("id_lv", true)+(level+1).ToString();
			// ben
			var benstr = "0";
			PropertyDefinition.FormatType btype = PropertyDefinition.FormatType.Invalid;
			// For example, owned level 2 gives an id ending in "_3".
			nextlevelinternalid = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(selfinfo.talentTreeInternalId).ID + "_" + (level + 1).ToString();
			// With no owned level, benstr stays "0" and the format type comes from the next
			// level's entry.
			if (curtalent != null) {
				var id = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(curtalent.talentTreeInternalId).ID;
				benstr = playerTalentConfig.GetBenefitByStringId(curtalent.ID);
				btype = playerTalentConfig.GetBenefitTypeByStringId(curtalent.ID);
			}
			else
				btype = playerTalentConfig.GetBenefitTypeByStringId(nextlevelinternalid);
			// Percent values are stored as fractions: 0.05 shows as "5%".
			if (btype == PropertyDefinition.FormatType.Percent) {
				float n = 0;
				DB.DatabaseTools.UpdateData(benstr,out n);
				curBenefit.text = (n*100)+"%";
			} else if (btype == PropertyDefinition.FormatType.Integer) {
				curBenefit.text = benstr;
			}
			var nbenstr=playerTalentConfig.GetIncreaseBenefitByStringId(nextlevelinternalid);
			if (btype == PropertyDefinition.FormatType.Percent) {
				float n = 0;
				DB.DatabaseTools.UpdateData(nbenstr,out n);
				incBenefit.text = "+"+n*100+"%";
			}
			else if (btype == PropertyDefinition.FormatType.Integer) {
				incBenefit.text = "+"+nbenstr;
			}

			var fbenstr=playerTalentConfig.GetBenefitByStringId(maxtalent.ID);
			float nben = 0;
			float ninc = 0;
			float maxen = 0;
			DB.DatabaseTools.UpdateData(benstr,out nben);
			DB.DatabaseTools.UpdateData(nbenstr,out ninc);
			DB.DatabaseTools.UpdateData(fbenstr,out maxen);
			// For example, nben 0.05, ninc 0.05 and maxen 0.2 give 0.25×1265 = 316 for the current
			// bar and 0.5×1265 = 632 for the next-level bar.
			curBene.width = (int)(nben/maxen * processMaxLength);
			incBene.width = (int)((ninc+nben)/maxen * processMaxLength);

			// skill point is insufficient
			HeroData hdata = DBManager.inst.DB_hero.Get (PlayerData.inst.uid);
			// Both spend buttons need at least one skill point.
			if (hdata.skill_points<1) {
				addPointBtn.GetComponent<UIButton>().isEnabled = false;
				addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;
			} else {
				addPointBtn.GetComponent<UIButton>().isEnabled = true;
				addMaxPointBtn.GetComponent<UIButton>().isEnabled = true;
			}
			
			//hide
			if (maxtalent.type == 0) {
				curBenefit.gameObject.SetActive(true);
				incBenefit.gameObject.SetActive(true);
			} else {
				curBenefit.gameObject.SetActive(false);
				incBenefit.gameObject.SetActive(false);
			}
		} else if(curType == DLGType.FULLLVL){
			//fulllvlpart
			fulllvlpart.SetActive(true);
			fullLevel.text = ScriptLocalization.Get ("id_lv", true)+maxtalent.level;
			var fbenstr=playerTalentConfig.GetBenefitByStringId(maxtalent.ID);
			// In FULLLVL mode curtalent can't be null, so its ID gives the format type.
			PropertyDefinition.FormatType btype = playerTalentConfig.GetBenefitTypeByStringId(curtalent.ID);
			if (btype == PropertyDefinition.FormatType.Percent) {
				float n = 0;
				DB.DatabaseTools.UpdateData(fbenstr,out n);
				fullBenefit.text = (n*100)+"%";
			} else if (btype == PropertyDefinition.FormatType.Integer) {
				fullBenefit.text = fbenstr;
			}
			//hide
			if (maxtalent.type == 0) {
				fullBenefit.gameObject.SetActive(true);
			} else {
				fullBenefit.gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Requests the one level named by nextlevelinternalid. The buttons stay disabled until a later
	/// Init sets them again, which blocks repeat sends while the request is pending.
	/// </summary>
	public void OnSpendPoint()
	{
		var list = new List<long>();
		PlayerTalentInfo curplayertalentinfo = ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(nextlevelinternalid);
		list.Add(curplayertalentinfo.internalId);
		Hashtable ht = new Hashtable();
		ht.Add("skill_list", list.ToArray());
		MessageHub.inst.GetPortByAction("Hero:activeSkill").SendRequest(ht, ActiveSkillCallBack);
		addPointBtn.GetComponent<UIButton>().isEnabled = false;
		addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;
		ConfigPlayerTalent playerTalentConfig = ConfigManager.inst.DB_PlayerTalent;
		var maxtalent = playerTalentConfig.GetMaxLevelTalentByTalentTreeId(curtalentTreeId); 
		if (curplayertalentinfo!=null && curplayertalentinfo.level==maxtalent.level && onTalentLvlUpFull!=null) {
			TalentTreeInfo ti= ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(maxtalent.talentTreeInternalId);
			onTalentLvlUpFull (maxtalent.internalId,ti.tree);
		}
	}
	/// <summary>
	/// Requests as many levels as skill points allow, up to the max. From level 2 with max 5: 10
	/// points request levels 3, 4 and 5, while 2 points request 3 and 4.
	/// </summary>
	public void OnMaxSpendPoint()
	{
		HeroData hdata = DBManager.inst.DB_hero.Get (PlayerData.inst.uid);
		if (hdata == null)
			return;
		long spoints = hdata.skill_points;
		ConfigPlayerTalent playerTalentConfig = ConfigManager.inst.DB_PlayerTalent;
		var curtalent = playerTalentConfig.GetCurrentLevelTalentByTalentTreeId(curtalentTreeId);  
		var maxtalent = playerTalentConfig.GetMaxLevelTalentByTalentTreeId(curtalentTreeId);
		var curlevel=0;
		if (curtalent != null)
			curlevel = playerTalentConfig.GetPlayerTalentInfo (curtalent.ID).level;
		var maxlevel = maxtalent.level;

		var tempList = new List<long>();
		var info = curtalent;
		// The loop stops when the points run out or the max level is reached, whichever comes
		// first.
		for (; spoints >0 && curlevel!=maxlevel; spoints--,curlevel++){
			nextlevelinternalid = ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(maxtalent.talentTreeInternalId).ID + "_" + (curlevel + 1).ToString();
			info = ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(nextlevelinternalid);
			tempList.Add (info.internalId);
		}
		Hashtable ht = new Hashtable();
		ht.Add("skill_list", tempList.ToArray());
		MessageHub.inst.GetPortByAction("Hero:activeSkill").SendRequest(ht, ActiveSkillCallBack);
		addPointBtn.GetComponent<UIButton>().isEnabled = false;
		addMaxPointBtn.GetComponent<UIButton>().isEnabled = false;
		// info is the last level requested, or curtalent if the loop added none.
		if (info!=null && info.level==maxtalent.level && onTalentLvlUpFull!=null) {
			TalentTreeInfo ti= ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(maxtalent.talentTreeInternalId);
			onTalentLvlUpFull (maxtalent.internalId,ti.tree);
		}
	}

	/// <summary>
	/// On success the current level is read again from config: at max the popup closes, otherwise
	/// Reset clears the old clones before Init rebuilds.
	/// </summary>
	void ActiveSkillCallBack(bool ret,object data)
	{
		if (ret) {
			ConfigPlayerTalent playerTalentConfig = ConfigManager.inst.DB_PlayerTalent;
			var curtalent = playerTalentConfig.GetCurrentLevelTalentByTalentTreeId (curtalentTreeId);
			var maxtalent = playerTalentConfig.GetMaxLevelTalentByTalentTreeId (curtalentTreeId);
			if (curtalent!=null && curtalent.level == maxtalent.level) {
				UIManager.inst.CloseTopPopup ();
			}
			else {
				Reset ();
				Init ();
			}
		}
	}

	void Reset()
	{
		foreach (var slotGo in pool) {
			// Destroy only takes effect later in the frame, so unparenting first takes the clone
			// out of the hierarchy at once.
			slotGo.transform.parent = null;
			GameObject.Destroy (slotGo);
		}
		pool.Clear ();
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
	}
	/// <summary>
	/// Init runs on every show, reading the tree id from the Parameter.
	/// </summary>
	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter param = orgParam as Parameter;
		curtalentTreeId = param.talentTreeId;
		Init ();
	}
	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		// Hiding destroys the clones, so the next OnShow starts from an empty pool.
		Reset ();
	}
	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
	}
}

/*
 * Builds an alliance-versus-alliance battle report popup from a war report that arrives as a
 * hashtable. OnShow converts the hashtable to JSON, deserializes it, and calls Init. Init decides
 * which side is "mine" from the attacker flag and fills the header, overview, troop and boost
 * widgets. It spawns boost rows from hidden templates, tracks them in a pool, and then moves the
 * button group below the boost block. OnHide calls Reset, which re-enables the templates and
 * destroys everything in the pool, so the next show starts from a clean layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UI;
using DB;

using I2.Loc;

/// <summary>
/// 聯盟對聯盟戰報 Popup
/// </summary>
public class AllianceMailPopup : BaseReportPopup
{
	/// <summary>
	/// Report body taken from the deserialized WarReport in OnShow; Init and every summary
	/// calculation read from it.
	/// </summary>
	private WarReportContent wrc;
	public UIScrollView sv;
	public UILabel winLbl;							// 勝利文字
	public UILabel lossLbl;							// 戰敗文字
	public ItemInfo resreward;						// 顯示獎勵道具用標準樣板
	public ItemInfo lightpower;						// 光龍力量   
	public ItemInfo darkpower;						// 暗龍力量

	public WarOverview mywaroverview;				// 我方陣營資訊
	public WarOverview otherwaroverview;			// 敵方陣營資訊

	public TroopOverview mytroopoverview;	    	// 雙方軍隊交流資訊-我方
	public TroopOverview othertroopoverview;		// 雙方軍隊交流資訊-敵方

	public GameObject  boostdetailGroup;			// 帶有加成資訊的父節點
	public BoostInfo myboostinfo;					// 我方加成
	public BoostInfo otherboostinfo;				// 敵方加成

	public UISprite myboostbg;						// 我方加成背景
	public UISprite otherboostbg;					// 敵方加成背景

	public GameObject btnGroup;						// 按鈕群組

	public  float gapX = 100;						// 獎勵按鈕之間的水平距離
	/// <summary>
	/// Every clone spawned in Init is added here so Reset can destroy it when the popup hides.
	/// </summary>
	private List<GameObject> pool = new List<GameObject>();

	// 以下是部隊的擊殺損失資訊 建立的時間只有在打開+1合併的時候才會計算
	private TroopLeader mytd;	// 為了不要重複計算 這邊會放查詢到的攻守方資料
	/// <summary>
	/// Set in Init and read again later by GotoMycity and GotoEnemycity, so those handlers need
	/// Init to have run first.
	/// </summary>
	private TroopLeader othertd;
	/// <summary>
	/// Filled by SummarizeAllTroopDetail in Init and passed to the detail popup as the attacker
	/// side, even when the viewer defended.
	/// </summary>
	private Dictionary<string ,Dictionary<string,List<SoldierInfo.Data>>> allmytroopdetail     = new Dictionary<string, Dictionary<string,List<SoldierInfo.Data>>>();	// 攻擊方所有部隊詳細資料
	private Dictionary<string ,Dictionary<string,List<SoldierInfo.Data>>> allothertroopdetail = new Dictionary<string, Dictionary<string,List<SoldierInfo.Data>>>();	// 被攻擊方所有部隊詳細資料



	
	/// <summary>
	/// Needs wrc set beforehand. Chooses the sides, computes the totals, seeds every widget, and
	/// lays out the boost rows. The layout must be arranged before the templates are hidden.
	/// </summary>
	private void Init()
	{
		// 提供的資料可以分為兩種 一種是使用者本身  一種是和本身對戰時的對象
		bool isWin      = wrc.IsWinner();
		
		List<ItemInfo.Data> _rewarditem = new List<ItemInfo.Data>();

        ItemInfo.Data _lightpower   = new ItemInfo.Data();
        _lightpower.name 		    = wrc.dragon_attr != null ? wrc.dragon_attr.light : "0";

        ItemInfo.Data _darkpower    = new ItemInfo.Data();
        _darkpower.name 		    = wrc.dragon_attr != null ? wrc.dragon_attr.dark : "0";

        // I层的时候修改成 攻击方会有所不同 需要特别确认
        List<TroopDetail> _mytroopdetail    = null;
		List<TroopDetail> _othertroopdetail = null;
		// The viewer's side is always "my" side. The attacker and defender leaders and their troop
		// lists are swapped to match that role.
		if (wrc.IsAttacker ())
		{
			mytd	= wrc.attacker;
			othertd = wrc.defender;
			_mytroopdetail    = wrc.attacker_troop_detail;										// 依照攻守方 使用會取出不同的部隊資料
			_othertroopdetail = wrc.defender_troop_detail;
		}
		else
		{
			mytd	= wrc.defender;
			othertd = wrc.attacker;
			_mytroopdetail    = wrc.defender_troop_detail;										// 依照攻守方 使用會取出不同的部隊資料
			_othertroopdetail = wrc.attacker_troop_detail;
		}

		// The acronym is wrapped in parentheses only when it exists. Adding a null string to a
		// name gives just the name, so acronym "ABC" with name "Bob" shows "(ABC)Bob", and a null
		// acronym shows "Bob".
		string _myAllianceShortName 	= mytd.acronym 	!= null ? "(" + mytd.acronym + ")" : null;				// 縮短聯盟名稱
		string _otherAllianceShortName 	= othertd.acronym != null ? "(" + othertd.acronym + ")" : null;			// 縮短聯盟名稱
		string _myName					= _myAllianceShortName 	 + mytd.name;									// 結合後的自己名稱
		string _otherName				= _otherAllianceShortName + othertd.name;								// 結合後的別人名稱

		long _myPowerLost    = wrc.CalculateAllPowerLost(_mytroopdetail);
		long _otherPowerLost = wrc.CalculateAllPowerLost(_othertroopdetail);
		long _myTroopKill    = wrc.CalculateAllTroopKill(_mytroopdetail);					// 防止溢位使用 long 對應服務器中的 int64
		long _otherTroopKill = wrc.CalculateAllTroopKill(_othertroopdetail);
		long _myTroopNotGood = wrc.CalculateAllTroopNotGood(_mytroopdetail);				// 防止溢位使用 long 代表傷兵
		long _otherTroopNotGood  = wrc.CalculateAllTroopNotGood(_othertroopdetail);
		long _myTroopLost        = wrc.CalculateAllTroopLost(_mytroopdetail);
		long _otherTroopLost     = wrc.CalculateAllTroopLost(_othertroopdetail);
		long _myTroopWound       = wrc.CalculateAllTroopWound(_mytroopdetail);
		long _otherTroopWound    = wrc.CalculateAllTroopWound(_othertroopdetail);
		long _myTroopSurvive     = wrc.CalculateAllTroopSurvive(_mytroopdetail);
		long _otherTroopSurvive  = wrc.CalculateAllTroopSurvive(_othertroopdetail);

		// The dictionaries are members that outlive one show, so they are emptied before the
		// summary writes into them again.
		allmytroopdetail.Clear();
		allothertroopdetail.Clear();
		wrc.SummarizeAllTroopDetail (_mytroopdetail,    ref allmytroopdetail);					// 摘要出"兵種"/"職業"/"等級"的詳細資料
		wrc.SummarizeAllTroopDetail (_othertroopdetail, ref allothertroopdetail);

		// 遍歷目前所有加成狀況
		List<BoostInfo.Data> _myBoostDetail    = new List<BoostInfo.Data>();				// 己方的詳細加成資料
		List<BoostInfo.Data> _otherBoostDetail = new List<BoostInfo.Data>();				// 敵方的詳細加成資料
		mytd.SummarizeBoostDetail(ref _myBoostDetail);
		othertd.SummarizeBoostDetail(ref _otherBoostDetail);

		winLbl.gameObject.SetActive (isWin);
		lossLbl.gameObject.SetActive (!isWin);

        if(isWin) {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false,string.Empty);
        }
        else {
            BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_loser", null, true, false, string.Empty);
        }

		// 時間文字
		time.text 	= Utils.FormatTimeForMail (mailtime);

		// 接下來提取出道具獎勵此區資料 以方便後面做設定
		List<Vector3> _reswardpositions = new List<Vector3>(_rewarditem.Count);	// 先設定好初始值 方便下面做更新
		// Fills the positions list with one entry per reward, spaced gapX apart, starting at the
		// template's local position.
		Utils.ArrangePosition(resreward.transform.localPosition, _rewarditem.Count, gapX,  0f, ref _reswardpositions);

		for (int i = 0; i < _reswardpositions.Count; i++)										// 透過迴圈來填滿獎勵資料
		{
			GameObject _reward = PrefabManagerEx.Instance.Spawn(resreward.gameObject, resreward.transform.parent);
			pool.Add(_reward);

			_reward.transform.localPosition = _reswardpositions[i];
			_reward.GetComponent<ItemInfo>().SeedData(_rewarditem[i]);							// 道具資料設定
		}

		// 光龍 暗龍資料
		lightpower.SeedData(_lightpower);
		darkpower.SeedData(_darkpower);

		// 攻守雙方的摘要資料
		WarOverview.Data _mywaroverviewdata   = new WarOverview.Data();	
		_mywaroverviewdata.name         = _myName;
		// The portrait number is appended to a fixed texture path to make the icon path.
		_mywaroverviewdata.icon         = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + mytd.portrait;
        _mywaroverviewdata.setIcon      = mytd.icon;
        _mywaroverviewdata.lordTitleId  = mytd.lord_title;
        _mywaroverviewdata.k            = mytd.k;
        _mywaroverviewdata.x            = mytd.x;
        _mywaroverviewdata.y            = mytd.y;
        _mywaroverviewdata.powerlost    = _myPowerLost;
		_mywaroverviewdata.dsht         = mytd.dragon;
		_mywaroverviewdata.trooplost    = _myTroopLost;
		mywaroverview.SeedData (_mywaroverviewdata);										// 己方資料設定

		// The same Data instance is filled again with the enemy's values and passed to the second
		// overview.
		_mywaroverviewdata.name         = _otherName;
        _mywaroverviewdata.icon         = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + othertd.portrait;
        _mywaroverviewdata.setIcon      = othertd.icon;
        _mywaroverviewdata.lordTitleId  = othertd.lord_title;
        _mywaroverviewdata.k            = othertd.k;
        _mywaroverviewdata.x            = othertd.x;
        _mywaroverviewdata.y            = othertd.y;
        _mywaroverviewdata.powerlost    = _otherPowerLost;
		_mywaroverviewdata.dsht         = othertd.dragon;
        _mywaroverviewdata.trooplost    = _otherTroopLost;

        otherwaroverview.SeedData (_mywaroverviewdata);										// 敵方資料設定

		// 攻守雙方的部隊交流資訊
		TroopOverview.Data _mytroopoverviewdata = new TroopOverview.Data();
		_mytroopoverviewdata.kill      = _myTroopKill;
        _mytroopoverviewdata.dragonAoeKill = mytd.dragon_skill_aoe_killed;
        _mytroopoverviewdata.dead      = _myTroopLost;
		_mytroopoverviewdata.wounded   = _myTroopWound;
		_mytroopoverviewdata.survived  = _myTroopSurvive;
		mytroopoverview.SeedData (_mytroopoverviewdata);									// 己方資料設定

		// The same Data instance is filled again with the enemy's values before seeding the enemy
		// troop overview.
		_mytroopoverviewdata.kill      = _otherTroopKill;
        _mytroopoverviewdata.dragonAoeKill = othertd.dragon_skill_aoe_killed;
        _mytroopoverviewdata.dead      = _otherTroopLost;
		_mytroopoverviewdata.wounded   = _otherTroopWound;
		_mytroopoverviewdata.survived  = _otherTroopSurvive;
		othertroopoverview.SeedData (_mytroopoverviewdata);									// 敵方資料設定
	
		// 加成資料設定
		float _everyShiftDistanceY = myboostinfo.GetComponent<UIWidget>().height;			// 每次增加的高度 使用節點高度 因為已經把 widget 往下移動
		// The start sits half a row above the template so each loop iteration can step down half a
		// row, place a row, and step down another half. With height 40 and template y 0, rows land
		// at 0, -40 and -80.
		float _startDistanceY = myboostinfo.transform.localPosition.y + _everyShiftDistanceY / 2;

		BoostInfo boostinfodirtyInstead = null;

		foreach (BoostInfo.Data boostdata in _myBoostDetail)									// 我方加成詳細資料
		{
			_startDistanceY -= _everyShiftDistanceY / 2;


			GameObject mybsetinfo = PrefabManagerEx.Instance.Spawn(myboostinfo.gameObject, myboostinfo.transform.parent);
			pool.Add (mybsetinfo);

			Vector3 _pos = myboostinfo.transform.localPosition;
			_pos.y = _startDistanceY;
			mybsetinfo.transform.localPosition = _pos;
			
			_startDistanceY -= _everyShiftDistanceY / 2;

			boostinfodirtyInstead = mybsetinfo.GetComponent<BoostInfo> ();
			boostinfodirtyInstead.SeedData (boostdata);
		}

		// 計算出總邊框的長度為多少
		if (_myBoostDetail.Count != 0)
		{
			myboostbg.gameObject.SetActive(true);
			// The background height equals rows times the truncated row height, so 3 rows of 40
			// give 120. With no rows the background is hidden.
			myboostbg.height	 = _myBoostDetail.Count * (int)_everyShiftDistanceY;
		}
		else
		{
			myboostbg.gameObject.SetActive(false);
		}

		// The cursor is reset to the enemy template, so the enemy column is laid out the same way,
		// independent of the "my" column.
		_startDistanceY = otherboostinfo.transform.localPosition.y + _everyShiftDistanceY / 2;

		foreach (BoostInfo.Data boostdata in _otherBoostDetail)								// 敵方加成詳細資料
		{
			_startDistanceY -= _everyShiftDistanceY / 2;
			
			GameObject mybsetinfo = PrefabManagerEx.Instance.Spawn(otherboostinfo.gameObject, otherboostinfo.transform.parent);
			pool.Add (mybsetinfo);

			Vector3 _pos = otherboostinfo.transform.localPosition;
			_pos.y = _startDistanceY;
			mybsetinfo.transform.localPosition = _pos;

			_startDistanceY -= _everyShiftDistanceY / 2;
			
			boostinfodirtyInstead = mybsetinfo.GetComponent<BoostInfo> ();
			boostinfodirtyInstead.SeedData (boostdata);
		}

		// 計算出總邊框的長度為多少
		if(_otherBoostDetail.Count !=0)
		{
			otherboostbg.gameObject.SetActive(true);
			otherboostbg.height	 = _otherBoostDetail.Count * (int)_everyShiftDistanceY;
		}
		else
		{
			otherboostbg.gameObject.SetActive(false);
		}

		// 設定好總大小後 依照大小改變接下來的座標顯示
		ArrangeLayout ();

		// 隱藏樣板
		HideTemplate (true);
	}

	// 載入部隊詳細資料
	public void OnLoadTroopDetail()
	{
		UIManager.inst.OpenPopup ("Report/WarReportDetail", new WarReportDetail.Parameter { pattackertroopdetail = allmytroopdetail, pdefendertroopdetail = allothertroopdetail});
	}


	/// <summary>
	/// Measures the boost group's widget bounds after the rows have been spawned. It then places
	/// the button group that many units below the group's own y, so base -200 with height 300 puts
	/// the buttons at -500. Finally it refreshes the scroll view.
	/// </summary>
	private void ArrangeLayout()
	{
		// 節點長度
		float basepoint 		= boostdetailGroup.transform.localPosition.y;
		Bounds tgroupBounds 	= NGUIMath.CalculateRelativeWidgetBounds(boostdetailGroup.transform);
		float boostgrouplength  = tgroupBounds.size.y;

		// 按鈕節點用重新計算的方式
		Vector3 _pos = btnGroup.transform.localPosition;
		_pos.y = basepoint - boostgrouplength;
		btnGroup.transform.localPosition = _pos;

		sv.UpdatePosition ();
	}

	/// <summary>
	/// Undoes Init: it resets the scroll view, shows the templates again, and detaches and destroys
	/// every pooled clone.
	/// </summary>
	private void Reset()
	{
		sv.ResetPosition();

		// If a Rigidbody is on the scroll view, it is made kinematic with gravity off.
		Rigidbody rb = sv.transform.GetComponent<Rigidbody> ();
		if (null != rb) {
			rb.isKinematic = true;
			rb.useGravity = false;
		}

		HideTemplate (false);

		foreach (GameObject go in pool)
		{
			// The clone is detached from its parent before PrefabManagerEx destroys it.
			go.transform.parent = null;
			PrefabManagerEx.Instance.Destroy(go);
		}
		pool.Clear ();
	}

	/// <summary>
	/// Toggles the three templates that Init clones. Their active state is the inverse of hide.
	/// </summary>
	private void HideTemplate(bool hide)										// 隱藏樣板
	{
		resreward.gameObject.SetActive (!hide);
		myboostinfo.gameObject.SetActive (!hide);
		otherboostinfo.gameObject.SetActive (!hide);
	}

	public void GotoMycity()
	{
		// The coordinates start at 0 and are filled by DatabaseTools.UpdateData from the leader's
		// k, x and y before the map jump.
		int mk = 0, mx = 0, my = 0;
		DatabaseTools.UpdateData(mytd.k, ref mk);
		DatabaseTools.UpdateData(mytd.x, ref mx);
		DatabaseTools.UpdateData(mytd.y, ref my);
		GoToTargetPlace(mk, mx, my);
	}

	public void GotoEnemycity()
	{
		int ok = 0, ox = 0, oy = 0;
		DatabaseTools.UpdateData(othertd.k, ref ok);
		DatabaseTools.UpdateData(othertd.x, ref ox);
		DatabaseTools.UpdateData(othertd.y, ref oy);
		GoToTargetPlace(ok, ox, oy);
	}

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);

		// 戰報初始化
		string _jsonwrc = Utils.Object2Json(param.hashtable);
		// The hashtable goes to JSON and then into a WarReport. Only its data part is kept, and
		// Init depends on it being set first.
		var _warReport	= Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<WarReport>(_jsonwrc);
		wrc = _warReport.data;
		Init ();
	}
	
	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);

		Reset ();
	}
}

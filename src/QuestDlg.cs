/*
 * Quest dialog with four tabs selected by index: empire 0, daily 1, alliance 2 and VIP 3. Only the
 * empire and alliance tabs have content; the daily and VIP buttons pop a coming-soon notice.
 * Changing SelectedIndex restyles the tab buttons and redraws the chosen tab. The empire tab shows
 * the recommended quest and as many common quests as there are renderers, with finished
 * placeholders for empty data. The alliance tab reloads the alliance sub-dialog. While the dialog
 * is shown it listens for quest removal and claims. On a claim it plays a resource particle effect
 * for each resource whose RewardMax check passes, then redraws.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using DB;
using UI;

public class QuestDlg : Dialog {

	public QuestItemRenderer[] commonQuests;
	public QuestItemRenderer recommendQuest;

	public UIButton empireSelctedBt;
	public UIButton empireNormalBt;
	public UIButton dailySelctedBt;
	public UIButton dailyNormalBt;
	public UIButton allianceSelctedBt;
	public UIButton allianceNormalBt;
	public UIButton vipSelctedBt;
	public UIButton vipNormalBt;

	public GameObject recommendContent;
	public GameObject commonContent;

	public GameObject recommendFinish;
	public GameObject commonFinish;

	public GameObject empireContent;
	public GameObject allianceContent;

	public AllianceQuestDlg allianceQuestDlg;

	public UILabel title;

	private const string food_vfxPath = "Prefab/VFX/fx_acquire_wheat";
	private const string wood_vfxPath = "Prefab/VFX/fx_acquire_wood";
	private const string ore_vfxPath = "Prefab/VFX/fx_acquire_mineral";
	private const string silver_vfxPath = "Prefab/VFX/fx_acquire_coin";

	private IVfx foodEffect;
	private IVfx woodEffect;
	private IVfx oreEffect;
	private IVfx silverEffect;

	/// <summary>
	/// -1 means no tab is selected. OnHide resets it to -1 so the next OnShow goes through the
	/// setter and redraws tab 0.
	/// </summary>
	private int _selectedIndex = -1;

	public int SelectedIndex
	{
		get {
			return _selectedIndex;
		}
		set {
			// Assigning the current index again does nothing, so reselecting the current tab does
			// not reload it.
			if (_selectedIndex != value) {
				_selectedIndex = value;
				ResetButton();
				UpdateUI();
			}
		}
	}

	private void ResetButton()
	{
        // Every selected/normal pair starts in the unselected look except empire, which starts
        // selected and is flipped back when any later tab is chosen. The switch then marks the
        // chosen tab. For example, index 2 leaves empire normal and alliance selected.
        SetItemVisiable(empireSelctedBt, true);
        SetItemVisiable(empireNormalBt);
        SetItemVisiable(dailySelctedBt);
        SetItemVisiable(dailyNormalBt, true);
        SetItemVisiable(allianceSelctedBt);
        SetItemVisiable(allianceNormalBt, true);
        SetItemVisiable(vipSelctedBt);
        SetItemVisiable(vipNormalBt, true);
        if (SelectedIndex > 0)
        {
            SetItemVisiable(empireSelctedBt);
            SetItemVisiable(empireNormalBt, true);
        }

		NGUITools.SetActive (empireContent, false);
		NGUITools.SetActive (allianceContent, false);

		// Both content roots are hidden first, so tabs 1 and 3 show no content panel; only tabs 0
		// and 2 turn one on.
		switch (_selectedIndex) {
		case 0: 
			NGUITools.SetActive (empireContent, true);
			NGUITools.SetActive (allianceContent, false);
			break;
		case 1: 
			SetItemVisiable(dailySelctedBt, true); 
			SetItemVisiable(dailyNormalBt); 
			break;
		case 2: 
			SetItemVisiable(allianceSelctedBt, true); 
			SetItemVisiable(allianceNormalBt); 
			NGUITools.SetActive (empireContent, false); 
			NGUITools.SetActive (allianceContent, true);
			break;
		case 3: 
			SetItemVisiable(vipSelctedBt, true);
			SetItemVisiable(vipNormalBt); 
			break;
		}
	}

	void Start () {
        
	}

	private void CreateFakeDatas()
	{
		if (ConfigManager.inst.DB_AllianceQuest == null)
		{
			ConfigManager.inst.DB_AllianceQuest = new ConfigAllianceQuest();
		}

		for (int i = 0; i < 5; i++)
		{
			long id = ClientIdCreater.CreateLongId(ClientIdCreater.IdType.ITEM);
			ConfigManager.inst.DB_AllianceQuest.CreateFakeData(id);
			DBManager.inst.DB_Local_TimerQuest.CreateFakeData(id, TimerQuestData.QuestStatus.STATUS_ACTIVE);
		}
	}

    private void SetItemVisiable(MonoBehaviour item, bool visable = false)
    {
        NGUITools.SetActive(item.gameObject, visable);
    }

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
        StopParticle();
        AddEventHandler ();
		// The first show lands on the empire tab. The index is negative only before the first show
		// or after OnHide.
		if (SelectedIndex < 0) {
			SelectedIndex = 0;
		}
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		RemoveEventHandler ();
		_selectedIndex = -1;
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		// Releases the item renderers' subscriptions, clears the alliance sub-dialog, and stops
		// then deletes the particle effects before the base close runs.
		Clear ();
		allianceQuestDlg.Clear ();
		StopParticle ();
		DestroyEffect ();
		base.OnClose (orgParam);
	}

	/// <summary>
	/// Deletes each created effect through VfxManager by its Guid and nulls the fields, so
	/// ClaimHandler creates fresh effects next time.
	/// </summary>
	private void DestroyEffect()
	{
		if (foodEffect != null) {
			VfxManager.Instance.Delete (foodEffect.Guid);
		}
		if (woodEffect != null) {
			VfxManager.Instance.Delete (woodEffect.Guid);
		}
		if (oreEffect != null) {
			VfxManager.Instance.Delete (oreEffect.Guid);
		}
		if (silverEffect != null) {
			VfxManager.Instance.Delete (silverEffect.Guid);
		}
		foodEffect = null;
		woodEffect = null;
		oreEffect = null;
		silverEffect = null;
	}

	private void AddEventHandler()
	{
		// Added in OnShow and removed in OnHide. These two must stay paired, or repeated shows
		// would deliver each event more than once.
		DBManager.inst.DB_Quest.onDataRemoved += Refresh;
		PlayerData.inst.QuestManager.OnQuestClaimed += ClaimHandler;
	}

	private void Refresh(long id)
	{
		UpdateUI ();
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_Quest.onDataRemoved -= Refresh;
		PlayerData.inst.QuestManager.OnQuestClaimed -= ClaimHandler;
	}
		
	private void Clear()
	{
		for(int i = 0 , count = commonQuests.Length ; i < count ; i++)
		{
			commonQuests[i].Clear();
		}
		recommendQuest.Clear ();
	}

    private void UpdateUI ()
	{
		// Only tabs 0 and 2 have refresh logic; tabs 1 and 3 leave the panel as it was.
		switch (SelectedIndex) {
		case 0: 
			RefreshEmpireQuest (); 
			break;
		case 2: 
			RefreshAllainceQuest ();
			break;
		}
	}

	private void RefreshAllainceQuest ()
	{
		title.text = ScriptLocalization.Get("id_uppercase_alliance_quests",true);
		allianceQuestDlg.Clear ();
		allianceQuestDlg.StartLoadAllainceQuest ();
	}

	private void RefreshEmpireQuest (){

		// A null recommended quest switches to the finished placeholder instead of the renderer.
		if (DBManager.inst.DB_Quest.RecommendQuest == null) {
			NGUITools.SetActive(recommendFinish,true);
			NGUITools.SetActive(recommendContent,false);
		}else {
			NGUITools.SetActive(recommendFinish,false);
			NGUITools.SetActive(recommendContent,true);
			recommendQuest.SetData(DBManager.inst.DB_Quest.RecommendQuest.QuestID);
		}

		title.text = ScriptLocalization.Get("id_uppercase_quests",true);
		List<QuestData2> commons = DBManager.inst.DB_Quest.CommonQuests;
		if (commons == null || commons.Count == 0)
        {
			NGUITools.SetActive(commonFinish,true);
			NGUITools.SetActive(commonContent,false);
		} else {
			NGUITools.SetActive(commonFinish,false);
			NGUITools.SetActive(commonContent,true);
			// Renderers beyond the number of common quests are hidden. With 3 renderers and 2
			// quests, the third renderer is turned off; quests beyond the renderer count are not
			// shown.
			for (int i = 0, count = commonQuests.Length; i < count; i++) {
				QuestItemRenderer questItem = commonQuests [i];
				if (i < commons.Count) {
					NGUITools.SetActive(questItem.gameObject, true);
					questItem.SetData(commons[i].QuestID);
				} else {
					NGUITools.SetActive(questItem.gameObject, false);
				}
			}
		}
	}

	public void SelectedEmpireQuest()
	{
		SelectedIndex = 0;
	}

	public void SelectedDailyQuest()
	{
        Utils.PopUpCommingSoon();
	}

	public void SelectedAllainceQuest()
	{
		SelectedIndex = 2;
	}

	public void SelectedVIPQuest()
	{
        Utils.PopUpCommingSoon();
	}

	private void StopParticle()
	{
		if (foodEffect != null) {
			foodEffect.Stop ();
		}
		if (woodEffect != null) {
			woodEffect.Stop ();
		}
		if (oreEffect != null) {
			oreEffect.Stop ();
		}
		if (silverEffect != null) {
			silverEffect.Stop ();
		}
	}

	private void ClaimHandler(QuestRewardAgent agent)
	{
		// Running effects are stopped first so each claim replays from the start. Each effect is
		// created once and reused on later claims until DestroyEffect deletes it.
		StopParticle ();
		if (agent.FoodRewardMax ()) {
			if(foodEffect == null)
			{
				foodEffect = VfxManager.Instance.Create(food_vfxPath);
			}
			foodEffect.Play(transform);
		}

		if (agent.WoodRewardMax ()) {
			if(woodEffect == null)
			{
				woodEffect = VfxManager.Instance.Create(wood_vfxPath);
			}
			woodEffect.Play(transform);
		}

		if (agent.OreRewardMax ()) {
			if(oreEffect == null)
			{
				oreEffect = VfxManager.Instance.Create(ore_vfxPath);
			}
			oreEffect.Play(transform);
		}

		if (agent.SilverRewardMax ()) {
			if(silverEffect == null)
			{
				silverEffect = VfxManager.Instance.Create(silver_vfxPath);
			}
			silverEffect.Play(transform);
		}

		// Redraws the current tab after the claim.
		UpdateUI ();
	}
}

/*
 * Shows details of a kingdom boss at a map coordinate and lets the player start an attack march on
 * it. OnShow reads the coordinate from its Parameter and looks up the tile. It then spawns a 3D
 * preview of the boss, fills the static labels and award icons, and calls CheckCount to ask the
 * server for the player's attack count, score, rank and total damage. OnCallBack stores that
 * reply, runs UpdateUI for the tile-dependent text and button, then rewrites the attack label and
 * the button state from the count. AttackHandler repeats the slot and count checks before opening
 * the march dialog, and OnHide destroys the preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class KingdomBossDetailDlg : Dialog
{
	private const string DAMAGE_AWARD_PATH = "Texture/ItemIcons/item_gve_kill_chest_6";

	private const string KILL_AWARD_PATH = "Texture/ItemIcons/item_gve_kill_chest_6";

	private const string AUCTION_AWARD_PATH = "Texture/ItemIcons/icon_iap_gold2";

	public UILabel title;

	public UILabel desc;

	public UITexture monsterIcon;

	public RewardNormalItem[] rewardItems;

	public UILabel spirit;

	public UIButton attackBt;

	public UILabel normalTip;

	public UIProgressBar progressBar;

	public UILabel progressDesc;

	public PVEMonsterPreview previewPrefab;

	private Coordinate _targetLocation;

	private TileData _tileData;

	private GameObject monster;

	private PVEMonsterPreview preview;

	private bool _open;

	public UITexture damageAwardImage;

	public UITexture rankAwardImage;

	public UITexture killIAwardmage;

	public UITexture auctionAwardImage;

	public UITexture damageRewardBg;

	public UITexture rankRewardBg;

	public UITexture killRewardBg;

	public UITexture auctionRewardBg;

	public UILabel myHarm;

	public UILabel rankRewardLabel;

	public UILabel myRank;

	public UILabel totalDamage;

	/// <summary>
	/// Attacks already made, as reported by the server under "times"; OnCallBack and AttackHandler
	/// compare it with the configured maximum.
	/// </summary>
	private long _currentCount;

	private long _score;

	private long _rank;

	private long _totalDamage;

	/// <summary>
	/// Remaining reward slots for SetRewardItem; OnShow resets it to the length of rewardItems, and
	/// each filled slot takes one away.
	/// </summary>
	private int _maxReward = 3;

	/// <summary>
	/// Loads the four award icons from fixed resource paths, with three sharing one path, and gives
	/// each the normal item background for index 0.
	/// </summary>
	private void LoadAwardsTextures()
	{
		BuilderFactory.Instance.HandyBuild(this.damageAwardImage, "Texture/ItemIcons/item_gve_kill_chest_6", null, false, true, string.Empty);
		BuilderFactory.Instance.HandyBuild(this.rankAwardImage, "Texture/ItemIcons/item_gve_kill_chest_6", null, false, true, string.Empty);
		BuilderFactory.Instance.HandyBuild(this.killIAwardmage, "Texture/ItemIcons/item_gve_kill_chest_6", null, false, true, string.Empty);
		BuilderFactory.Instance.HandyBuild(this.auctionAwardImage, "Texture/ItemIcons/icon_iap_gold2", null, false, true, string.Empty);
		Utils.SetItemNormalBackground(this.damageRewardBg, 0);
		Utils.SetItemNormalBackground(this.rankRewardBg, 0);
		Utils.SetItemNormalBackground(this.killRewardBg, 0);
		Utils.SetItemNormalBackground(this.auctionRewardBg, 0);
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		KingdomBossDetailDlg.Parameter parameter = orgParam as KingdomBossDetailDlg.Parameter;
		// When orgParam is null, _targetLocation and _tileData keep the values stored by an
		// earlier show.
		if (orgParam != null)
		{
			this._targetLocation = parameter.coordinate;
			this._tileData = PVPMapData.MapData.GetReferenceAt(this._targetLocation);
		}
		this._maxReward = this.rewardItems.Length;
		// A new preview instance is created on every show and Clear destroys it on hide, so OnShow
		// and OnHide must stay paired or previews pile up.
		this.monster = UnityEngine.Object.Instantiate(this.previewPrefab.gameObject);
		NGUITools.SetActive(this.monster, true);
		this.preview = this.monster.GetComponent<PVEMonsterPreview>();
		// NGUITools.SetLayer applies the layer named UI3D to the preview object and all of its
		// children.
		NGUITools.SetLayer(this.monster, LayerMask.NameToLayer("UI3D"));
		this.preview.InitializeCharacter(this._tileData);
		// Attack text without a count at first; OnCallBack replaces it once the server reply
		// arrives.
		this.spirit.text = ScriptLocalization.Get("pve_monster_uppercase_attack", true);
		this.rankRewardLabel.text = Utils.XLAT("event_ranking_rewards_name");
		this.desc.text = string.Empty;
		this.title.text = string.Empty;
		this.LoadAwardsTextures();
		// The request is asynchronous, so the count, score, rank and damage labels keep their
		// earlier text until OnCallBack runs.
		this.CheckCount();
	}

	public void OnViewHelp()
	{
		UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter
		{
			id = "help_worldboss_reward"
		});
	}

	/// <summary>
	/// Sends only the kingdom number of the target to WorldBoss:getTimes, and the reply goes to
	/// OnCallBack.
	/// </summary>
	private void CheckCount()
	{
		Hashtable postData = new Hashtable();
		postData.Add("kingdom_id", this._targetLocation.K);
		RequestManager.inst.SendRequest("WorldBoss:getTimes", postData, new Action<bool, object>(this.OnCallBack), true);
	}

	private void OnCallBack(bool success, object result)
	{
		// A failed or null reply leaves every field and label as it was.
		if (success && result != null)
		{
			this._currentCount = Utils.TryParseLong(result as Hashtable, "times");
			this._score = Utils.TryParseLong(result as Hashtable, "score");
			this._rank = Utils.TryParseLong(result as Hashtable, "rank");
			this._totalDamage = Utils.TryParseLong(result as Hashtable, "total_damage");
			// UpdateUI runs first, and the count check below has the final say over the attack
			// label and attackBt.isEnabled.
			this.UpdateUI();
			// Falls back to 10 when the config row attack_worldboss_num_max is absent. Example:
			// with a maximum of 10 and 7 attacks made, the label ends in "    (7/10)", is white
			// and the button is enabled; at 10/10 the label turns red and the button is disabled.
			int maxCount = 10;
			GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_num_max");
			if (config != null)
			{
				maxCount = config.ValueInt;
			}
			this.spirit.text = ScriptLocalization.Get("pve_monster_uppercase_attack", true) + "    (" + this._currentCount + "/" + maxCount + ")";
			if (this._currentCount >= maxCount)
			{
				this.spirit.color = Color.red;
				this.attackBt.isEnabled = false;
			}
			else
			{
				this.spirit.color = Color.white;
				this.attackBt.isEnabled = true;
			}
			this.myHarm.text = Utils.XLAT("leaderboards_your_damage") + this._score.ToString();
			this.myRank.text = Utils.XLAT("leader_board_rank") + this._rank.ToString();
			// Total damage fills parameter "0" of the localized status template.
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", this._totalDamage.ToString());
			this.totalDamage.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_status", para, true);
		}
	}

	public void OnCloseHandler()
	{
		UIManager.inst.CloseDlg(null);
	}

	/// <summary>
	/// Empties every reward slot and destroys the preview created in OnShow.
	/// </summary>
	private void Clear()
	{
		for (int i = 0; i < this.rewardItems.Length; i++)
		{
			this.rewardItems[i].Clear();
		}
		UnityEngine.Object.Destroy(this.monster);
		this.preview = null;
	}

	private void UpdateUI()
	{
		if (this._tileData == null)
		{
			return;
		}
		// The button is hidden and the tip shown when the player is a foreigner on the map and the
		// target is outside InHeitudi, or when the player's city lies in a different kingdom from
		// the target.
		if ((PVPSystem.Instance.Map.IsForeigner() && !PVPMap.InHeitudi(this._targetLocation)) || PlayerData.inst.playerCityData.cityLocation.K != this._targetLocation.K)
		{
			this.attackBt.isEnabled = false;
			NGUITools.SetActive(this.attackBt.gameObject, false);
			NGUITools.SetActive(this.normalTip.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(this.attackBt.gameObject, true);
			NGUITools.SetActive(this.normalTip.gameObject, false);
			// Here the city's kingdom already equals the target's kingdom, so the button is
			// enabled only if the tile's own location is also in that kingdom.
			this.attackBt.isEnabled = (this._tileData.Location.K == PlayerData.inst.playerCityData.cityLocation.K);
		}
		DB.KingdomBossData kingdomBossData = this._tileData.KingdomBossData;
		KingdomBossStaticInfo bossInfo = ConfigManager.inst.DB_KingdomBoss.GetItem(kingdomBossData.configId);
		if (bossInfo != null)
		{
			int bossLevel = bossInfo.BossLevel;
			this.desc.text = bossInfo.GetTalk();
			if (this.title != null)
			{
				string xlat = bossInfo.LocalName;
				this.title.text = Utils.XLAT("id_lv") + bossLevel + " " + xlat;
			}
			// This count of 0 does not last: UpdateUI is called only from OnCallBack, which
			// overwrites this label right after it returns.
			int maxCount = 10;
			GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_num_max");
			if (config != null)
			{
				maxCount = config.ValueInt;
			}
			int attackCount = 0;
			this.spirit.text = ScriptLocalization.Get("pve_monster_uppercase_attack", true) + "    (" + attackCount + "/" + maxCount + ")";
		}
	}

	/// <summary>
	/// Fills rewardItems in order from the reward's list and ignores any reward beyond the array
	/// length or after _maxReward reaches zero. Example: three slots and five rewards fill slots 0
	/// to 2 and leave _maxReward at 0.
	/// </summary>
	private void SetRewardItem(Reward reward)
	{
		if (reward == null)
		{
			return;
		}
		List<Reward.RewardsValuePair> rewards = reward.GetRewards();
		for (int i = 0; i < rewards.Count; i++)
		{
			Reward.RewardsValuePair rewardsValuePair = rewards[i];
			if (this._maxReward != 0)
			{
				if (i < this.rewardItems.Length)
				{
					ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardsValuePair.internalID);
					this.rewardItems[i].SetData(RewardNormalItem.RewardType.item, itemInfo.LocName, itemInfo.ImagePath);
					this._maxReward--;
				}
			}
		}
	}

	/// <summary>
	/// Checks, in order, that a march slot is free and that the count from the last server reply is
	/// below the configured maximum (default 10). It then opens MarchAllocDlg for a world boss
	/// attack with zero energy cost.
	/// </summary>
	public void AttackHandler()
	{
		if (DB.DBManager.inst.DB_March.GetUsedMarchSlotCount(false) >= PlayerData.inst.playerCityData.marchSlot)
		{
			GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
			return;
		}
		int maxCount = 10;
		GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("attack_worldboss_num_max");
		if (config != null)
		{
			maxCount = config.ValueInt;
		}
		if (this._currentCount >= maxCount)
		{
			UIManager.inst.toast.Show(ScriptLocalization.Get("monster_attack_not_enough_stamina_description", true), null, 3f, false);
			return;
		}
		UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter
		{
			location = this._targetLocation,
			marchType = MarchAllocDlg.MarchType.worldBossAttack,
			energyCost = 0
		}, true, true, true);
	}

	/// <summary>
	/// Releases the preview and the reward slots each time the dialog is hidden.
	/// </summary>
	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		this.Clear();
	}

	/// <summary>
	/// Carries the map coordinate of the boss into OnShow.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
		public Coordinate coordinate;
	}
}

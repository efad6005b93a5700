/*
 * Fills one alliance hero achievement slot. FeedData resolves the achievement config from the
 * data's id, then the achievement's group config. If either lookup fails it stops before touching
 * the UI. Otherwise it fills in the name, the condition text, the icon, the star multiplier and
 * the progress bar, then shows either the reward area or the completed text. OnRewardItemPress
 * opens a tip for whichever reward texture was pressed. The three currency reward icons come from
 * ValhallaPayload, and the item reward comes from the item table, using the achievement's itemId.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

/// <summary>
/// An alliance hero achievement slot. Achievements whose rewards are not yet taken (unfinished or
/// finished) show their rewards; taken ones show completed text.
/// </summary>
public class HeroAchievementSlotRender : MonoBehaviour {
	const string OBTAIN_AFTER_COMPLETE = "alliance_hero_hall_completion_rewards_name";
	const string COMPLETED = "id_already_completed";

	public UILabel achievementName;
	public UILabel condition;
	public GameObject completed;
	public UILabel completedRewards;
	public UILabel sliderText;
	public UISlider slider;
	public UITexture reward1;
	public UITexture reward2;
	public UITexture reward3;
	public UITexture reward4;
	public UILabel prestigeValue;
	public UILabel sacrificePrice;
	public UILabel valorPrice;
	public UILabel rewardItem;
	public UILabel starMultiplier;

	public UILabel completedText;

	public GameObject rewardArea;

	public UITexture achievementIcon;

	public QuestIconRenderer questIconRender;

	private DB.AllianceAchievementData data;
	private ValhallaAllianceAchievementInfo achievementInfo;
	private AllianceAchievementGroupInfo achievementGroupInfo;

	public void FeedData(DB.AllianceAchievementData data) {
		if (data == null) {
			return;
		}
		// The data is stored before the config lookups, so an early return below leaves the new
		// data stored while the UI still shows the previous achievement.
		this.data = data;
		achievementInfo = ConfigManager.inst.DB_ValhallaAchievement.Get (data.achievementId);
		if (achievementInfo == null) {
			return;
		}
		achievementGroupInfo = ConfigManager.inst.DB_ValhallaAchievementGroup.Get (achievementInfo.groupId);
		if (achievementGroupInfo == null) {
			return;
		}
		UpdateAchievementItem();
	}

	private void UpdateAchievementItem() {
		achievementName.text = Utils.XLAT(achievementGroupInfo.locName);

		Dictionary<string, string> para = new Dictionary<string, string>();
		// The description's parameter named "0" receives the target value; a value of 5 fills that
		// parameter with "5".
		para.Add("0", achievementInfo.value.ToString());
		condition.text = ScriptLocalization.GetWithPara(achievementGroupInfo.locDescription, para, true);

		BasePresent present = data.present;
		if (present != null) {
			// The present is refreshed before its icon path is read. UpdateSlider refreshes it
			// again before reading the progress.
			present.Refresh();
			BuilderFactory.Instance.HandyBuild(achievementIcon, present.IconPath, null, true, false, string.Empty); 
		}

		// A star value of 3 is shown as "x3".
		starMultiplier.text = string.Format ("x{0}", achievementInfo.star);

		UpdateSlider();

		// Every status but FINISHED_TAKEN, including unfinished, shows the rewards; FINISHED_TAKEN
		// shows the completed text.
		if (data.status != (long)ValhallaAllianceAchievementStatus.FINISHED_TAKEN) {
			rewardArea.gameObject.SetActive(true);
			completed.SetActive(false);

			prestigeValue.text = achievementInfo.prestige.ToString();
			sacrificePrice.text = achievementInfo.sacrifice_crystal_price.ToString();
			valorPrice.text = achievementInfo.valor_coin_price.ToString();
			rewardItem.text = achievementInfo.itemCount.ToString();

			completedRewards.text = ScriptLocalization.Get (OBTAIN_AFTER_COMPLETE, true);

			// reward1 to reward3 always hold the prestige, crystal and valor coin icons, in that
			// order. OnRewardItemPress relies on this order to tell which reward was pressed.
			BuilderFactory.Instance.HandyBuild(reward1, ValhallaPayload.Instance.SacrificePrestigeImagePath, null, true, false, string.Empty);
			BuilderFactory.Instance.HandyBuild(reward2, ValhallaPayload.Instance.SacrificeCrystalImagePath, null, true, false, string.Empty);
			BuilderFactory.Instance.HandyBuild(reward3, ValhallaPayload.Instance.ValorCoinImagePath, null, true, false, string.Empty);

			// reward4 shows the achievement's item. OnRewardItemPress repeats this same lookup for
			// its tip.
			ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(achievementInfo.itemId);
			BuilderFactory.Instance.HandyBuild(reward4, info.ImagePath, null, true, false, string.Empty);
		} 
		else {
			rewardArea.gameObject.SetActive(false);
			completed.SetActive(true);

			completedText.text = ScriptLocalization.Get(COMPLETED, true);
		}
	}
	
	private void UpdateSlider() {
		BasePresent present = data.present;
		// Without a present, the slider and its text keep their previous values.
		if (present != null) {
			present.Refresh();
			slider.value = present.GetProgressBarValue();
			sliderText.text = present.GetProgressContent();
		}
	}

	public void OnRewardItemPress(GameObject go) {
		string name = string.Empty;
		string texturePath = string.Empty;
		string description = string.Empty;

		// The tip is anchored at the pressed object's transform.
		Transform trans = go.transform;

		if (go == reward1.gameObject) {
			texturePath = ValhallaPayload.Instance.SacrificePrestigeImagePath;
			name = ValhallaPayload.Instance.SacrificePrestigeName;
			description = Utils.XLAT("item_alliance_hero_honor_description");
		}
		else if (go == reward2.gameObject) {
			texturePath = ValhallaPayload.Instance.SacrificeCrystalImagePath;
			name = ValhallaPayload.Instance.SacrificeCrystalName;
			description = Utils.XLAT("item_alliance_hero_hall_crystals_description");
		}
		else if (go == reward3.gameObject) {
			texturePath = ValhallaPayload.Instance.ValorCoinImagePath;
			name = ValhallaPayload.Instance.ValorCoinName;
			description = Utils.XLAT("item_alliance_hero_coin_description");
		}
		else {
			ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(achievementInfo.itemId);
			texturePath = info.ImagePath;
			name = info.LocName;
			description = info.LocDescription;
		}

		// Every reward tip uses the same fixed frame texture and an empty first argument.
		Utils.ShowCustomItemTip(new ItemTipCustomInfo.ItemTipData(string.Empty, name, description, texturePath, "Texture/Equipment/frame_equipment_5"), trans);
	}
}

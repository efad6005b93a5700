/*
 * Fills a dragon summary panel: dragon power, level, experience progress toward the next level,
 * and the current tendency's name, bonus, description and icon. Refresh reads everything from the
 * player's dragon data and the dragon config tables, and skips each optional label that is not
 * assigned. Clear releases the tendency icon texture. The change button opens the tendency skills
 * popup, or shows a toast while the dragon is on a march.
 */
using UI;
using UnityEngine;

public class DragonPowerItem : MonoBehaviour
{
	public UILabel power;

	public UILabel exp;

	public UILabel level;

	public UIProgressBar progressBar;

	public UILabel _tendencyType;

	public UILabel _tendencyDesc;

	public UILabel _tendencyBonus;

    public UITexture _tendencyIcon;

    public void Clear()
    {
        BuilderFactory.Instance.Release(_tendencyIcon);
    }

    public void Refresh()
	{
		if (power)
		{
			this.power.text = PlayerData.inst.userData.dragon_power.ToString();
		}
		// Level info is read even without a progress bar, but it is used only inside the progress
		// block.
		DragonInfo levelInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
		if (progressBar != null)
		{
			DragonInfo nextLevelInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level + 1L);
			NGUITools.SetActive(this.progressBar.gameObject, true);
			// Progress runs from this level's experience threshold to the next; for example
			// thresholds 1000 and 1500 with 1200 XP give 200/500 and a bar at 0.4.
			if (nextLevelInfo != null)
			{
				long levelExp = PlayerData.inst.dragonData.Xp - levelInfo.exp;
				long levelSpan = nextLevelInfo.exp - levelInfo.exp;
				float value = levelExp / (float)levelSpan;
				this.progressBar.value = value;
				this.exp.text = levelExp.ToString() + "/" + levelSpan.ToString();
			}
			else
			{
				// At the top level, when no next level exists, the bar is full and the label shows
				// the localized max-level text.
				this.progressBar.value = 1f;
				this.exp.text = I2.Loc.ScriptLocalization.Get("dragon_max_level", true);
			}
			// The level label is set only when a progress bar is also present.
			if (level != null)
			{
				this.level.text = PlayerData.inst.dragonData.Level.ToString();
			}
		}
        ConfigDragonTendencyBoostInfo data = ConfigManager.inst.DB_ConfigDragonTendencyBoost.GetData(PlayerData.inst.dragonData.tendency);
        // With no config entry for the tendency, all tendency fields keep their earlier values.
        if (data != null)
        {
            if (_tendencyType)
            {
                _tendencyType.text = Utils.GetDragonTendencyDesc(PlayerData.inst.dragonData);
            }
            if (_tendencyBonus)
            {
                // The bonus is a fraction, so 0.25 shows as "25%".
                _tendencyBonus.text = string.Format("{0}%", new object[]
                {
                    PlayerData.inst.dragonData.TendencyBonus * 100f
                });
            }
            if (_tendencyDesc)
            {
                _tendencyDesc.text = data.LocalSkillDesc;
            }
            if (_tendencyIcon)
            {
                BuilderFactory.Instance.HandyBuild(_tendencyIcon, data.IconPath, null);
            }
        }
    }

	public void OnButtonChangeFormatClicked()
	{
        // A non-zero march ID means the dragon is on a march, and the tendency cannot be changed
        // then.
        if (PlayerData.inst.dragonData.MarchId != 0L)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("dragon_type_change_condition_not_satisfied", true), null, 3f, true);
        }
        else
        {
            DragonTendencySkillsPopup.Parameter param = new DragonTendencySkillsPopup.Parameter();
            param.dragonData = PlayerData.inst.dragonData;
            UIManager.inst.OpenPopup("Dragon/DragonTendencySkillsPopup", param);
        }
	}
}

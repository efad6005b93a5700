/*
 * Popup showing two boost lines for the dragon. Each line pairs the DragonInfo level boost from
 * the Parameter with the dark or light boost from the tendency config of the player's current
 * dragon tendency, formatted once in OnShow.
 */
using UnityEngine;
using UI;
using DB;

public class DragonStatsInfoPopup : Popup
{
	public static string DRAGON_STATS_INFO_POPUP = "Dragon/DragonStatsInfoPopup";

	public class Parameter : Popup.PopupParameter
	{
		public DragonInfo dragonInfo;
	};

	public UILabel boostLabel1;
	public UILabel boostLabel2;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		UpdateUI((orgParam as Parameter).dragonInfo);
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}

	void UpdateUI(DragonInfo dragonInfo)
	{
		ConfigDragonTendencyBoostInfo info = ConfigManager.inst.DB_ConfigDragonTendencyBoost.GetData(PlayerData.inst.dragonData.tendency);
		// "{0:P2}" formats a fraction as a percentage with two decimals, so 0.05 gives about "5.00
		// %", followed by the coloured signed tendency boost.
		boostLabel1.text = string.Format("{0:P2}", dragonInfo.level_boost) + ConfigBoost(info.dark_boost);
		boostLabel2.text = string.Format("{0:P2}", dragonInfo.level_boost) + ConfigBoost(info.light_boost);
	}

    string ConfigBoost(string boost)
    {
        // Parses the config string to choose colour and sign; the formatted text uses the
        // parsed value.
        float _boost = 0;
        DatabaseTools.UpdateData(boost, ref _boost);
        // Zero counts as positive and gets a green "+". A negative value gets a red "-" with its
        // absolute value, so the sign is not doubled.
        if (_boost >= 0)
        {
            return "[00FF00FF]+" + string.Format("{0:P2}", _boost);
        }
        else
        {
            return "[FF0000FF]-" + string.Format("{0:P2}", Mathf.Abs(_boost));
        }
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}

/*
 * On an area click, shows the localized tip key as a toast for three seconds.
 */
using UI;
using UnityEngine;

public class MerlinTrialsTroopSlider : TroopSlider
{
    public string tip = "toast_trial_num_troops_no_change";

    public void OnAreaClick()
	{
        UIManager.inst.toast.Show(Utils.XLAT(tip), null, 3.0f);
    }
}

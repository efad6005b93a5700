/*
 * Shows one configured reward as an item icon with its count, plus a localized step label only
 * when the step is above zero; click shows the item tip, press delays it, and release stops it.
 */
using UnityEngine;

public class DestinySealStepItem : MonoBehaviour
{
    public ItemIconRenderer itemIcon;
    public UILabel labelStep;

    private long itemID;
    
    public void SetData(long rewardID, long step)
    {
        DestinySealMainInfo info = ConfigManager.inst.DB_DestinySealMain.GetInfo(rewardID);
        if (info == null)
        {
            // An unknown reward id only logs, leaving the icon and any earlier itemID used for
            // tips unchanged.
            Debug.LogErrorFormat("can't find reward info {0}", rewardID);
            return;
        }
        itemID = info.ItemID;
        itemIcon.SetData(itemID, string.Empty, false, (int)info.Number);

        bool show = step > 0;
        labelStep.gameObject.SetActive(show);
        if (show)
        {
            labelStep.text = Utils.XLAT("tavern_destiny_seal_step_status", new object[] { "0", step.ToString() });
        }
    }

    public void OnItemClick()
    {
        Utils.ShowItemTip(itemID, transform);
    }
    public void OnItemPress()
    {
        Utils.DelayShowTip(itemID, transform);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }
}

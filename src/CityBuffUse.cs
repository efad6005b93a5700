/*
 * Uses a city buff item. Alert and peace shield boosts are refused with a toast while a PVP march
 * exists. If a boost of the same type is already running, a two-button popup asks before replacing
 * it. Otherwise one item is consumed through DirectlyUse. The resultHandler reaches ItemBag only
 * when the item is actually used.
 */
using UnityEngine;
using I2.Loc;
using UI;

public class CityBuffUse : ItemBaseUse
{
    public CityBuffUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public CityBuffUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        OnUseItem(resultHandler);
    }

    private void OnUseItem(System.Action<bool, object> resultHandler)
    {
        // info may be null here. The checks guarded by it are skipped, and so is the replace check
        // below.
        BoostStaticInfo info = ConfigManager.inst.DB_Boosts.GetBoostByItemInternalId(Info.internalId);
        if (info != null)
        {
            // Both branches test HasPVPMarch and differ only in toast key; other boost types pass
            // through.
            if (info.Type == BoostType.alert && DB.DBManager.inst.DB_March.HasPVPMarch())
            {
                string key = "toast_boost_alert_cooldown_warning";
                UIManager.inst.toast.Show(Utils.XLAT(key), null, 3f);
                return;
            }
            else if (info.Type == BoostType.peaceshield && DB.DBManager.inst.DB_March.HasPVPMarch())
            {
                string key = "exception_1300170";
                UIManager.inst.toast.Show(Utils.XLAT(key), null, 3f);
                return;
            }
        }
        // CheckBoostIsStart decides if a same-type boost is active. When it is false, the item is
        // used without asking.
        bool isUsedBefore = info != null && Utils.CheckBoostIsStart(info.Type);
        string desc = ScriptLocalization.Get("boost_replace_warning", true);
        if (isUsedBefore)
        {
            string yesTxt = ScriptLocalization.Get("shop_buy_yesbtlabel", true);
            string noTxt = ScriptLocalization.Get("shop_buy_nobtlabel", true);
            string titleStr = ScriptLocalization.Get("shop_buy_useTitle", true);
            // Right is "yes": it uses the item and closes all popups. Left has no event, so
            // declining uses nothing and leaves resultHandler uncalled.
            UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
            {
                setType = DoubleButtonPopup.SetType.LeftButtonClickEvent | DoubleButtonPopup.SetType.RightButtonClickEvent
                          | DoubleButtonPopup.SetType.RightButtonClickCloseAll | DoubleButtonPopup.SetType.TitleText,
                title = titleStr,
                leftButtonText = noTxt,
                leftButtonClickEvent = null,
                rightButtonText = yesTxt,
                rightButtonClickEvent = () => { DirectlyUse(resultHandler); },
                description = desc,
            });
        }
        else
        {
            DirectlyUse(resultHandler);
        }
    }
}

/*
 * Popup shown when the player lacks wheel currency (a type containing casino1) or card currency
 * (any other type). It sets the matching title, text and icon, and its button opens the casino
 * store on the matching tab. For the wheel it also shows the time to the next free spin, refreshed
 * each second through Oscillator's secondEvent while the popup is shown.
 */
using System;
using UI;
using UnityEngine;
using Newtonsoft.Json;

public class CasinoGetMorePopup : Popup {

    public class Parameter : UI.Popup.PopupParameter {
        public string type;
    }

    public UILabel nextFreeTime;
    public UILabel panelTitle;
    public UILabel panelDetailes;
    public UITexture iconTexture;

    private string type;

    public void ShowPanelDetails() {
        string tmpIcon = "Texture/ItemIcons/";
        if (type.Contains("casino1")) {
            panelTitle.text = Utils.XLAT("tavern_wheel_not_enough_title");
            panelDetailes.text = Utils.XLAT("tavern_wheel_not_enough_description");
            tmpIcon += "item_casino_knucklebone_tiny";
        } else {
            panelTitle.text = Utils.XLAT("tavern_cards_not_enough_title");
            panelDetailes.text = Utils.XLAT("tavern_cards_not_enough_description");
            tmpIcon += "item_casino_rune_stone_tiny";
        }
        BuilderFactory.Instance.HandyBuild(iconTexture, tmpIcon, null, true, false, string.Empty);
    }
    #region OVERRIDE

    public override void OnShow(UIControler.UIParameter orgParam = null) {
        base.OnShow(orgParam);
        CasinoGetMorePopup.Parameter parameter = orgParam as CasinoGetMorePopup.Parameter;
        if (parameter != null) {
            // Without a Parameter, the type from the previous show is kept.
            type = parameter.type;
        }
        if (type.Contains("casino1")) {
            nextFreeTime.gameObject.SetActive(true);
            AddEventHandler();
        }
        // Fills the countdown once at show time, since the per-second event only fires later.
        ExecuteInSecond();
        ShowPanelDetails();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null) {
        base.OnHide(orgParam);
        if (type.Contains("casino1")) {
            RemoveEventHandler();
        }
    }

    #endregion

    #region Event

    public void OnGetMoreBtnPressed() {
        // Closes this popup before opening the store on the tab that matches the type.
        UIManager.inst.ClosePopup(ID, null);
        UIManager.inst.OpenDlg("Casino/CasinoStoreDlg", new CasinoStoreDlg.Parameter { displayType = type.Contains("casino1")? CasinoStoreDlg.DisplayType.BAG_WHEEL : CasinoStoreDlg.DisplayType.CARD_BEACH }, true, true, true);
    }

    public void OnCloseBtnPressed() {
        UIManager.inst.ClosePopup(ID, null);
    }

    #endregion
    #region Private

    private void AddEventHandler() {
        Oscillator.Instance.secondEvent += ExecuteInSecond;
    }

    private void RemoveEventHandler() {
        // Unsubscribes only while an Oscillator instance is available.
        if (Oscillator.IsAvailable) {
            Oscillator.Instance.secondEvent -= ExecuteInSecond;
        }
    }

    private void ExecuteInSecond(int time = 0) {
        nextFreeTime.text = string.Format(Utils.XLAT("tavern_wheel_next_free_spin"), CasinoFunHelper.Instance.FreeSpinLeftTime);
    }
    #endregion
}

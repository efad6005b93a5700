/*
 * Confirmation dialog for buying one tower benefit. It shows the name, the icon and a localized
 * summary built from the caller's Parameter, and on confirm it runs the caller's onBuyClicked and
 * closes.
 */
using UnityEngine;
using System;
using UI;
using I2.Loc;
using System.Collections.Generic;

public class MerlinTowerBuyBuffConfirmPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public string benefitName;
        public string benefitIcon;
        public int type;
        public int price;
        public float value;
        public PropertyDefinition.FormatType format;

        /// <summary>
        /// Run on confirm; the store popup uses it to send the buy request.
        /// </summary>
        public Action onBuyClicked;
    }

    private const string BUY_BENEFITS = "tower_buy_benefits_title";
    private const string BUY_BENEFITS_MOST_DES = "tower_buy_benefits_floor_description";
    private const string BUY_BENEFITS_TROOP = "tower_buy_benefits_troop_floor_description";


    public UILabel title;
    public UILabel benefitName;
    public UITexture benefitIcon;
    public UILabel confirm;
    public UILabel confirmLabel;
    public UILabel cancelLabel;

	private Parameter param;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		param = orgParam as Parameter;
		if(param == null)
			return;

        UpdateUI();
	}

    private void UpdateUI()
    {
        title.text = Utils.XLAT(BUY_BENEFITS);
        benefitName.text = param.benefitName;
        cancelLabel.text = Utils.XLAT("id_uppercase_cancel");
        confirmLabel.text = Utils.XLAT("id_uppercase_confirm");
        BuilderFactory.Instance.HandyBuild(benefitIcon, param.benefitIcon, null, true, false, string.Empty);

        Dictionary<string, string> para = new Dictionary<string, string>();
        // Capacity items fill {0} with the price and {1} with the formatted value. Other items
        // fill {0} with the already-composed name and {1} with the price, so value and format go
        // unused for them.
        if(param.type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
        {
            para.Clear();
            para.Add("0", param.price.ToString());
            para.Add("1", Utils.GetBenefitValueString(param.format, param.value));
            confirm.text = ScriptLocalization.GetWithPara(BUY_BENEFITS_MOST_DES, para, true);
        }
        else
        {
            para.Clear();
            para.Add("0", param.benefitName);
            para.Add("1", param.price.ToString());
            confirm.text = ScriptLocalization.GetWithPara(BUY_BENEFITS_TROOP, para, true);
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnConfirmBtnClicked()
    {
        // Closes only after the callback runs, and also closes when the callback returns early,
        // e.g. after the full-troop toast; with no callback the confirm button does nothing.
        if(param.onBuyClicked != null)
        {
            param.onBuyClicked.Invoke();
            OnCloseBtnClicked();
        }
    }

    public void OnCancelBtnClicked()
    {
        OnCloseBtnClicked();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
		
	}
}

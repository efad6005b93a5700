/*
 * Renders one benefit slot in the tower shop and reports clicks on it. FeedData stores the record
 * and redraws name, price and icon; a boughtLayer other than -1 switches the slot to a bought
 * label and disables its collider. The owning popup uses the Bought and Disable setters to mark
 * the slot after a purchase, and OnItemClicked forwards the slot to whoever subscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class MerlinTowerBenefitItemRender : MonoBehaviour
{
    private const string USE_CONSUME = "id_use_consume";
    private const string HAVE_BOUGHT = "tower_floor_benefit_bought_description";

    public enum BenefitType
    {
        /// <summary>
        /// These values match the integer type stored on shop rows and benefit records; DirectlyUse
        /// starts at 1, so MarchCapacity is 2.
        /// </summary>
        DirectlyUse = 1,
        MarchCapacity,
    }

    public UILabel benefitName;
    public UILabel cost;
    public UILabel bought;
    public UILabel price;
    public UITexture benefitIcon;

    public Action<MerlinTowerBenefitItemRender> OnItemClickedHandler;

    private bool isBought = false;

    public bool IsBought
    {
        get
        {
            return isBought;
        }
    }

    /// <summary>
    /// Setting true shows the bought label with the slot's current layer and blocks clicks; setting
    /// false does nothing, so this setter cannot undo a purchase mark.
    /// </summary>
    public bool Bought
    {
        set
        {
            if(value)
            {
                NGUITools.SetActive(bought.gameObject, value);
                GetComponent<BoxCollider>().enabled = false;
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("0", currentLayer.ToString());
                bought.text = ScriptLocalization.GetWithPara(HAVE_BOUGHT, para, true);
            }
        }
    }

    /// <summary>
    /// Shows the bought overlay with empty text, greying the slot out without a floor number; false
    /// is ignored.
    /// </summary>
    public bool Disable
    {
        set
        {
            if(value)
            {
                bought.text = string.Empty;
                NGUITools.SetActive(bought.gameObject, value);
            }
        }
    }

    private MerlinTowerBenefitData data;

    public MerlinTowerBenefitData Data
    {
        get
        {
            return data;
        }
    }

    private int type;

    private int currentLayer;

    private int boughtLayer;

    private bool boughtInCurrentLayer;

    public void FeedData(MerlinTowerBenefitData data)
    {
        if(data == null)
            return;

        this.data = data;

        type = data.type;
        currentLayer = data.currentLayer;
        boughtLayer = data.boughtLayer;
        isBought = data.isBought;

        UpdateUI();
    }

    private void UpdateUI()
    {
        cost.text = ScriptLocalization.Get(USE_CONSUME, true);
        price.text = data.price.ToString();
        // Reset to the unbought look first so that UpdateBoughtItem alone decides whether the
        // label and collider change.
        bought.gameObject.SetActive(false);
        GetComponent<BoxCollider>().enabled = true;

        BuilderFactory.Instance.HandyBuild(benefitIcon, data.benefitIcon, null, true, false, string.Empty);

        // For MarchCapacity the name is a localization key whose {0} takes the formatted value;
        // other types append the formatted value to the name.
        if(type == (int)BenefitType.MarchCapacity)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", Utils.GetBenefitValueString(data.format, data.value));
            benefitName.text = ScriptLocalization.GetWithPara(data.benefitName, para, true);
        }
        else
        {
            benefitName.text = data.benefitName + Utils.GetBenefitValueString(data.format, data.value);
        }

        UpdateBoughtItem();
    }

    private void UpdateBoughtItem()
    {
        // -1 marks an unbought benefit; any other value is the floor shown in the label.
        if(boughtLayer != -1)
        {
            NGUITools.SetActive(bought.gameObject, true);
            GetComponent<BoxCollider>().enabled = false;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", boughtLayer.ToString());
            bought.text = ScriptLocalization.GetWithPara(HAVE_BOUGHT, para, true);
        }
    }

    public void OnItemClicked()
    {
        // The popup subscribes only for purchasable slots, so clicks on the others do nothing.
        if(OnItemClickedHandler != null)
        {
            OnItemClickedHandler.Invoke(this);
        }
    }
}

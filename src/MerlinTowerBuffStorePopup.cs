/*
 * Lists the guardian benefits a player can buy with mana for one tower floor, and handles their
 * purchase. OnOpen picks the floor to show and SortBenefits puts march-capacity items first.
 * UpdateUI then builds one item render per entry and marks each as bought or purchasable from the
 * cached shop items in the tower payload. A click passes mana and one-per-floor checks, then opens
 * a confirm popup whose callback sends the buy request; on success the local cache, the mana label
 * and the slots are updated. hasBoughtInCurrentLayer is the shared flag that limits purchases to
 * one per floor.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using I2.Loc;

public class MerlinTowerBuffStorePopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
		public int layer;
    }

    private const string BUY_BENEFITS = "tower_buy_benefits_title";
    private const string BUY_BENEFITS_DES = "tower_buy_benefits_description";
    private const string BUY_BENEFITS_AFTER_DES = "tower_buy_benefits_after_description";
    private const string OWN_COLON = "id_own_colon";
    private const string NOT_ENOUGH_MANA = "toast_tower_not_enough_mana";
    private const string GUARDIAN_BENEFIT = "tower_floor_guardian_benefit_name";
    private const string ONLY_ONE_BUY = "toast_tower_one_benefit_per_floor";
    private const string TROOP_FULL_NOW = "toast_tower_troops_uninjured_no_buy";

    public UILabel title;
    public UILabel layerTitle;
    public UILabel buyBenefitDes;
    public UILabel buyBenefitAfterDes;
    public UILabel owened;
    public UILabel magicValue;
    public GameObject benefitSlot;
    public UIGrid grid;

    /// <summary>
    /// Floor whose benefits are shown; may be one below initLayer.
    /// </summary>
    private int layer;

    private int initLayer;

    private long magicCount;

    /// <summary>
    /// Set once an item bought on the displayed floor is found or a purchase succeeds; it blocks
    /// further buys and greys out the slots.
    /// </summary>
    private bool hasBoughtInCurrentLayer;

    /// <summary>
    /// Slot whose purchase request was sent, set in the confirm callbacks and read by
    /// OnBuyCompleteCallback.
    /// </summary>
    private MerlinTowerBenefitItemRender currentBoughtItem;

    List<MagicTowerShopInfo> tempBenefits;

    List<MagicTowerShopInfo> benefits = new List<MagicTowerShopInfo>();
    List<MagicTowerShopInfo> marchCapacityBenefits = new List<MagicTowerShopInfo>();
    List<MagicTowerShopInfo> nonMarchCapacityBenefits = new List<MagicTowerShopInfo>();

    List<MerlinTowerBenefitItemRender> renderList = new List<MerlinTowerBenefitItemRender>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        Parameter param = orgParam as Parameter;
		if(param == null)
			return;

		initLayer = param.layer;
		layer = initLayer;

		// Both adjustments below set the floor to initLayer - 1 rather than stepping down twice,
		// so opening floor 5 shows floor 4 whichever of them applies.
		tempBenefits = ConfigManager.inst.DB_MagicTowerShop.GetWithLayer(initLayer);

		if(IsTopLayer())
		{
			Logger.Log("max level reach");
			layer = initLayer - 1;
			tempBenefits = ConfigManager.inst.DB_MagicTowerShop.GetWithLayer(layer);
		}

		// When the payload still reports a monster, the store falls back to the previous floor,
		// but this check never falls back from floor 1.
		if(ShouldShowPreviousLayerBuff())
		{
			Logger.Log("not attack the monster or attack fail, show last level buffs");
			layer = initLayer - 1;
			tempBenefits = ConfigManager.inst.DB_MagicTowerShop.GetWithLayer(layer);
		}

        SortBenefits();
		UpdateUI();
    }

    /// <summary>
    /// The order matters: UpdateBenefits fills renderList and sets hasBoughtInCurrentLayer, which
    /// DisableAllBuffItems then reads.
    /// </summary>
    private void UpdateUI()
    {
        UpdateStaticLables();
		UpdateInitMagicValue();
        UpdateBenefits();
        DisableAllBuffItems();
    }

    private bool IsTopLayer()
    {
        bool ret = false;
        // A current floor whose monster id is 0 counts as the top.
        ret = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo != null && MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo.TowerMonsterId == 0;
        return ret;
    }

    private bool ShouldShowPreviousLayerBuff()
    {
        bool ret = false;
        ret = MerlinTowerPayload.Instance.UserData.HasMonster && initLayer > 1;
        return ret;
    }

    private void SortBenefits()
    {
        // Stable split with march-capacity entries first and each group in config order, e.g. [A
        // DirectlyUse, B MarchCapacity, C DirectlyUse] becomes [B, A, C]. A slot's position in
        // benefits is what it later uses to find its shop id.
        for(int index = 0; index < tempBenefits.Count; index++)
        {
            if(tempBenefits[index].type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
            {
                marchCapacityBenefits.Add(tempBenefits[index]);
            }
            else
            {
                nonMarchCapacityBenefits.Add(tempBenefits[index]);
            }
        }

        benefits.AddRange(marchCapacityBenefits);
        benefits.AddRange(nonMarchCapacityBenefits);
    }

    private void UpdateStaticLables()
    {
        title.text = ScriptLocalization.Get(BUY_BENEFITS, true);
        owened.text = ScriptLocalization.Get(OWN_COLON, true);
        buyBenefitDes.text = ScriptLocalization.Get(BUY_BENEFITS_DES, true);
        buyBenefitAfterDes.text = ScriptLocalization.Get(BUY_BENEFITS_AFTER_DES, true);
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", layer.ToString());
        layerTitle.text = ScriptLocalization.GetWithPara(GUARDIAN_BENEFIT, para, true);
    }

    private void UpdateInitMagicValue()
    {
        if (MerlinTowerPayload.Instance.UserData == null)
        {
            // Without user data the mana shown and checked against prices is 0, so any item with a
            // positive price is rejected.
            magicCount = 0;
        }
        else
        {
            magicCount = MerlinTowerPayload.Instance.UserData.magic;
        }

		UpdateMagicValue(magicCount);
    }

    private void UpdateMagicValueAfterBought()
    {
        // Takes the mana from the buy response and mirrors the response into user data, so a store
        // opened later shows the same state.
        magicCount = MerlinTowerPayload.Instance.BoughtBenefit.magic;
        UdpateLocalCache();
        UpdateMagicValue(magicCount);
    }

    private void UdpateLocalCache()
    {
        // Refills the cached list in place with the server's bought ids, creating it if absent,
        // and copies mana and capacity, so later reads of UserData match the purchase.
        if (MerlinTowerPayload.Instance.UserData.shopItems == null)
        {
            MerlinTowerPayload.Instance.UserData.shopItems = new List<int>();
        }

        MerlinTowerPayload.Instance.UserData.shopItems.Clear();
        MerlinTowerPayload.Instance.UserData.shopItems.AddRange(MerlinTowerPayload.Instance.BoughtBenefit.shopItems);
        MerlinTowerPayload.Instance.UserData.magic = MerlinTowerPayload.Instance.BoughtBenefit.magic;
        MerlinTowerPayload.Instance.UserData.capacity = MerlinTowerPayload.Instance.BoughtBenefit.capacity;
    }

    private void UpdateMagicValue(long value)
    {
        magicValue.text = value.ToString();
    }

    private void UpdateBenefits()
    {
        for (int i = 0; i < benefits.Count; i++)
        {
            // Each slot is a copy of the template, parented to the grid with a reset transform and
            // then activated.
            GameObject go = GameObject.Instantiate(benefitSlot);
            go.transform.parent = grid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);

            MerlinTowerBenefitItemRender render = go.GetComponent<MerlinTowerBenefitItemRender>();

            bool isBought = false;
            int boughtLayer = -1;
            float boughtValue = 0;
            int boughtPrice = 0;
            List<int> boughtBuffs = MerlinTowerPayload.Instance.UserData.shopItems;
            // With no cached list every entry stays unbought and purchasable.
            if(boughtBuffs != null)
            {
                // An exact id match gives the floor that entry was bought on; a match on the
                // displayed floor sets the one-per-floor flag.
                for(int j = 0; j < boughtBuffs.Count; j++)
                {
                    if(benefits[i].internalId == boughtBuffs[j])
                    {
                        MagicTowerMainInfo d = ConfigManager.inst.DB_MagicTowerMain.GetData(benefits[i].MagicTowerMainId);
                        boughtLayer = d.Level;

                        if(layer == boughtLayer)
                        {
                            hasBoughtInCurrentLayer = true;
                        }

                        break;
                    }
                }

                // Non-capacity buffs are matched on the internal id of their first benefit
                // property, so a buff of the same kind bought on another floor shows as bought
                // here with that purchase's value, price and floor. The first match wins.
                if(benefits[i].type != (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
                {
                    List<Benefits.BenefitValuePair> info = benefits[i].Benefits.GetBenefitsPairs(false);
                    for(int k = 0; k < boughtBuffs.Count; k++)
                    {
                        MagicTowerShopInfo data = ConfigManager.inst.DB_MagicTowerShop.GetData(boughtBuffs[k]);
                        MagicTowerMainInfo floor = ConfigManager.inst.DB_MagicTowerMain.GetData(data.MagicTowerMainId);

                        if(data.type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
                            continue;

                        List<Benefits.BenefitValuePair> boughtInfo = data.Benefits.GetBenefitsPairs(false);
                        if(info[0].internalID == boughtInfo[0].internalID)
                        {
                            isBought = true;
                            boughtLayer = floor.Level;
                            boughtValue = boughtInfo[0].value;
                            boughtPrice = data.price;
                            break;
                        }
                    }
                }
                else
                {
                    // Any bought march-capacity item marks this entry bought; there is no break,
                    // so the last such item in the list supplies the floor.
                    for(int k = 0; k < boughtBuffs.Count; k++)
                    {
                        MagicTowerShopInfo data = ConfigManager.inst.DB_MagicTowerShop.GetData(boughtBuffs[k]);
                        MagicTowerMainInfo floor = ConfigManager.inst.DB_MagicTowerMain.GetData(data.MagicTowerMainId);

                        if(data.type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
                        {
                            isBought = true;
                            boughtLayer = floor.Level;
                        }
                    }
                }
            }
           
            MerlinTowerBenefitData benefit = new MerlinTowerBenefitData();

            if(benefits[i].type != (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
            {
                List<Benefits.BenefitValuePair> infoList = benefits[i].Benefits.GetBenefitsPairs(false);
                PropertyDefinition b  = infoList[0].propertyDefinition;
                benefit.benefitName = b.Name;
                benefit.benefitIcon = b.ImagePath;
                benefit.format = b.Format;

                // Bought slots take the purchase's values and get no click handler, so they cannot
                // be bought again.
                if(isBought)
                {
                    benefit.value = boughtValue;
                    benefit.price = boughtPrice;
                    benefit.boughtLayer = boughtLayer;
                }
                else
                {
                    render.OnItemClickedHandler += OnItemClickedHandler;
                    benefit.value = infoList[0].value;
                    benefit.price = benefits[i].price;
                    benefit.boughtLayer = -1;
                }
            }
            else
            {
                // Capacity rows supply their own localization key, icon file and percent value in
                // param1 instead of a property definition.
                benefit.benefitName = benefits[i].description;
                benefit.benefitIcon = "Texture/Benefits/" + benefits[i].icon;
                benefit.format = PropertyDefinition.FormatType.Percent;
                benefit.value = benefits[i].param1;
                benefit.price = benefits[i].price;
                // At this point hasBoughtInCurrentLayer reflects only the entries processed so far
                // in this loop. Capacity entries come first after sorting, so a non-capacity
                // purchase on this floor is not yet seen for them; DisableAllBuffItems still
                // blocks those slots afterwards.
                if(isBought && hasBoughtInCurrentLayer)
                {
                    benefit.boughtLayer = boughtLayer;
                }
                else
                {
                    benefit.boughtLayer = -1;
                    render.OnItemClickedHandler += OnItemClickedHandler;
                }
            }

            benefit.type = benefits[i].type;
            benefit.currentLayer = layer;
            // The index points back into benefits so the buy callbacks can send that entry's
            // internalId.
            benefit.index = i;
            benefit.isBought = isBought;
            benefit.boughtInCurrentLayer = hasBoughtInCurrentLayer;

            render.FeedData(benefit);
            renderList.Add(render);
        }
    }

    private void OnItemClickedHandler(MerlinTowerBenefitItemRender render)
    {
        // Checks run in this order, so a player short on mana sees that toast even when the
        // floor's purchase is already used.
        if(magicCount < render.Data.price)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get(NOT_ENOUGH_MANA, true));
            return;
        }

        if(hasBoughtInCurrentLayer)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get(ONLY_ONE_BUY, true));
            return;
        }

        // Unknown types fall through and nothing happens.
        switch(render.Data.type)
        {
            case (int)MerlinTowerBenefitItemRender.BenefitType.DirectlyUse:
                    BuyNoneMarchCapacityBenefit(render);
                break;
            case (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity:
                    BuyMarchCapacityBenefit(render);
                break;
            default:
                break;
        }
    }

    private void BuyMarchCapacityBenefit(MerlinTowerBenefitItemRender render)
    {
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", Utils.GetBenefitValueString(render.Data.format, render.Data.value));
        MerlinTowerBuyBuffConfirmPopup.Parameter param = new MerlinTowerBuyBuffConfirmPopup.Parameter();
        param.benefitName = ScriptLocalization.GetWithPara(render.Data.benefitName, para, true);
        param.benefitIcon = render.Data.benefitIcon;
        param.price = render.Data.price;
        param.value = render.Data.value;
        param.format = render.Data.format;
        param.type = (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity;
        // The capacity-full check runs when confirm is pressed, not when the store opens.
        param.onBuyClicked = () =>
        {
            if(MerlinTowerPayload.Instance.IsTroopCapacityFull)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get(TROOP_FULL_NOW, true));
                return;
            }

            int index = render.Data.index;
            currentBoughtItem = render;
            MerlinTowerPayload.Instance.SendBuyBenefitRequest(OnBuyCompleteCallback, benefits[index].internalId);
        };

        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerBuybuffWith2ButtonsPopup", param);
    }

    private void BuyNoneMarchCapacityBenefit(MerlinTowerBenefitItemRender render)
    {
        MerlinTowerBuyBuffConfirmPopup.Parameter param = new MerlinTowerBuyBuffConfirmPopup.Parameter();
        // value and format keep their defaults because the confirm popup reads them only for
        // capacity items.
        param.benefitName = render.Data.benefitName + Utils.GetBenefitValueString(render.Data.format, render.Data.value);
        param.benefitIcon = render.Data.benefitIcon;
        param.price = render.Data.price;
        param.type = (int)MerlinTowerBenefitItemRender.BenefitType.DirectlyUse;
        param.onBuyClicked = () =>
        {
            int index = render.Data.index;
            currentBoughtItem = render;
            MerlinTowerPayload.Instance.SendBuyBenefitRequest(OnBuyCompleteCallback, benefits[index].internalId);
        };

        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerBuybuffWith2ButtonsPopup", param);
    }

    private void OnBuyCompleteCallback(bool ret, object data)
    {
        // A failed request changes nothing, and the slot stays purchasable.
        if(ret)
        {
            hasBoughtInCurrentLayer = true;
            if(null != currentBoughtItem)
            {
                // Bought labels the slot with the displayed floor, taken from the slot's
                // currentLayer.
                currentBoughtItem.Bought = true;
                currentBoughtItem.GetComponent<BoxCollider>().enabled = false;
            }

            UpdateMagicValueAfterBought();
            DisableAllBuffItems();
        }
    }

    private void DisableAllBuffItems()
    {
        if(hasBoughtInCurrentLayer)
        {
            // Every collider is disabled, and unbought slots also get the blank overlay. The
            // just-bought slot is excluded because its IsBought still holds the value fed at build
            // time, and Disable would wipe the bought text just set.
            for(int i = 0; i < renderList.Count; i++)
            {
                if(!renderList[i].IsBought && currentBoughtItem != renderList[i])
                {
                    renderList[i].Disable = true;
                }
                renderList[i].GetComponent<BoxCollider>().enabled = false;
            }
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void ClearData()
    {
        // Unsubscribes before destroying, so no slot keeps a handler pointing back at this popup.
        for(int i = 0; i < renderList.Count; i++)
        {
            renderList[i].transform.parent = null;
            renderList[i].gameObject.SetActive(false);
            renderList[i].OnItemClickedHandler -= OnItemClickedHandler;
            GameObject.Destroy(renderList[i].gameObject);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        ClearData();
    }
}

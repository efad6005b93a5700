/*
 * Drives one wish button of the wish well for the resource named by m_Type. UpdateUI computes the
 * displayed yield from the building's highest level and this type's boost, then shows either a
 * free-gem price or a gold price. OnItemClicked checks gold when no free wishes remain and sends
 * the Wishing:wish request. A successful reply is decoded into WishWellPayload, and the stored
 * callback runs; WishWellPopup passes OnWish, which plays the result and refreshes.
 */
using System.Collections;
using UnityEngine;

public class WishWellItemRenderer : MonoBehaviour
{
    public string m_Type;
    public UILabel m_Count;
    public UILabel m_Price;
    public UITexture m_Icon;
    public UITexture m_ItemIcon;
    private OnWishCallback m_OnWish;

    private void Start()
    {
        // The icon path is built from m_Type, so the type string must match a texture named
        // type_icon.
        BuilderFactory.Instance.HandyBuild(
            m_ItemIcon,
            "Texture/BuildingConstruction/" + m_Type + "_icon",
            null,
            true,
            false);
    }

    public void UpdateUI(OnWishCallback callback)
    {
        // Stored for the reply in OnItemClicked; each UpdateUI call replaces it.
        m_OnWish = callback;

        int buildingLevel = CityManager.inst.GetHighestBuildingLevelFor("wish_well");
        WishWellData wishWellData = ConfigManager.inst.DB_WishWell.GetWishWellDataByLevel(buildingLevel);
        // The boost is looked up by how many wishes of this type were made in total. The price
        // below is looked up by how many were paid in gold.
        double boost = ConfigManager.inst.DB_WishWellTimes.GetBoostValue((int)WishWellPayload.Instance.GetTotalWishes(m_Type));

        int baseValue = GetBaseValueByType(wishWellData);
        // The result is truncated to int: base 1000 with boost 0.25 gives 1250, and with boost
        // 0.333 it gives 1333.
        int count = (int)(baseValue * (1 + boost));
        m_Count.text = Utils.FormatThousands(count.ToString());

        // Any remaining free wish gems make this wish free, whatever its type.
        if (WishWellPayload.Instance.gems > 0)
        {
            m_Price.text = Utils.XLAT("id_uppercase_free");
            m_Price.color = Color.white;
            BuilderFactory.Instance.HandyBuild(
                m_Icon,
                "Texture/ItemIcons/item_wishing_well_gem",
                null,
                true,
                false);
        }
        else
        {
            int price = ConfigManager.inst.DB_WishWellTimes.GetPriceValue((int)WishWellPayload.Instance.GetGoldWishes(m_Type));
            Utils.SetPriceToLabel(m_Price, price);
            BuilderFactory.Instance.HandyBuild(
                m_Icon,
                "Texture/BuildingConstruction/gold_coin",
                null,
                true,
                false);
        }
    }

    public void OnItemClicked()
    {
        // The gold check runs only when no free gems remain. It uses the same price lookup as
        // UpdateUI, so the checked price matches the shown one.
        if (WishWellPayload.Instance.gems <= 0)
        {
            int price = ConfigManager.inst.DB_WishWellTimes.GetPriceValue((int)WishWellPayload.Instance.GetGoldWishes(m_Type));
            if (price > PlayerData.inst.hostPlayer.Currency)
            {
                OperationTrace.TraceClickGetMoreButton(name);
                Utils.ShowNotEnoughGoldTip();
                return;
            }
        }

        PlaySound();

        Hashtable postData = new Hashtable();
        postData["type"] = m_Type;

        MessageHub.inst.GetPortByAction("Wishing:wish").SendRequest(postData, (bool ret, object data) =>
        {
            // On failure nothing changes and the callback does not run.
            if (ret)
            {
                AudioManager.Instance.StopAndPlaySound("sfx_city_make_wish");

                // The payload is updated before the callback, so OnWish reads this wish's gain and
                // critical.
                WishWellPayload.Instance.Decode(data as Hashtable);

                if (m_OnWish != null)
                    m_OnWish();
            }
        });
    }

    private int GetBaseValueByType(WishWellData wishWellData)
    {
        switch(m_Type)
        {
            case "food":
                return wishWellData.Food;
            case "wood":
                return wishWellData.Wood;
            case "ore":
                return wishWellData.Ore;
            case "silver":
                return wishWellData.Silver;
            case "steel":
                return wishWellData.Steel;
        }

        // Unknown types yield 0, which makes the shown count 0.
        return 0;
    }

    private void PlaySound()
    {
        switch (m_Type)
        {
            case "food":
                AudioManager.Instance.StopAndPlaySound("sfx_city_wish_food");
                break;
            case "wood":
                AudioManager.Instance.StopAndPlaySound("sfx_city_wish_wood");
                break;
            case "ore":
                AudioManager.Instance.StopAndPlaySound("sfx_city_wish_ore");
                break;
            case "silver":
                AudioManager.Instance.StopAndPlaySound("sfx_city_wish_silver");
                break;
            case "steel":
                AudioManager.Instance.StopAndPlaySound("sfx_city_wish_silver");
                break;
        }
    }

    public delegate void OnWishCallback();
}

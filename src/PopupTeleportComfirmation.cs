/*
 * Confirms a teleport of the player's city to a Coordinate passed in through Parameter. OnOpen
 * stores the target, and OnShow uses CanTeleport to choose between the teleport button and a
 * buy-and-teleport button with its gold price. OnTeleportPressed closes the dialog and refuses
 * while the player owns any march or any reinforce march. Otherwise it uses an owned item through
 * Teleport, or buys a targeted teleport through BuyAndTeleport. Three shop ids are involved:
 * targeted, random and beginner teleports.
 */
using UI;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class PopupTeleportComfirmation : Dialog
{
    public class Parameter : DialogParameter
    {
        public Coordinate coordinate;
    }

    [System.Serializable]
    protected class Panel
    {
        public UILabel coordinateK;
        public UILabel coordinateX;
        public UILabel coordinateY;
        public UILabel ownNumber;
        public UIButton teleport;
        public UIButton buyAndTeleport;
        public UILabel goldPrice;

    }

    /// <summary>
    /// Shop ids of the targeted, random and beginner teleport items. These ids decide both the
    /// ownership checks and which item is consumed.
    /// </summary>
    private const string SHOPITEM_TELEPORT = "shopitem_targettele";
    private const string SHOPITEM_RANDOM = "shopitem_randomtele";
    private const string SHOPITEM_BEGINNER = "shopitem_beginnertele";

    /// <summary>
    /// Target set in OnOpen, read by OnShow, CanTeleport, Teleport and BuyAndTeleport.
    /// </summary>
    private Coordinate _teleportTargetLocation;

    [SerializeField] private Panel panel;

    private static System.Action dbb;
    private static System.Action dbc;

    public void OnTeleportPressed()
    {
        // The confirmation dialog closes first, so any warning popup takes its place, and each
        // warning's button closes only itself.
        UIManager.inst.CloseDlg();

        if (DBManager.inst.DB_March.marchOwner.Count > 0)
        {
            UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
            {
                title = Utils.XLAT("id_uppercase_warning"),
                description = Utils.XLAT("teleport_no_march"),
                buttonClickEvent = () => {

                    UIManager.inst.CloseDlg();
                },
            });
        }
        else
        {
            // Any reinforce march target also blocks the teleport.
            List<long> reinforcetargetlist = DBManager.inst.DB_March.GetTargetListByType(DB.MarchData.MarchType.reinforce);
            if (reinforcetargetlist.Count > 0)
            {
                UIManager.inst.OpenPopup("SingleButtonPopup", new SingleButtonPopup.Parameter()
                {
                    title = "Warning",
                    description = "Can't teleport with reinforcement.",
                    buttonClickEvent = () =>
                    {

                        UIManager.inst.CloseDlg();
                    },
                });
            }
            else
            {
                if (CanTeleport())
                {
                    Teleport();
                }
                else if (_teleportTargetLocation.K == PlayerData.inst.CityData.MyCityData.cityLocation.K && ItemBag.Instance.CheckCanBuyShopItem(SHOPITEM_TELEPORT,false))
                {
                    BuyAndTeleport();
                }
            }
        }
    }
    public void OnClosePressed()
    {
        UIManager.inst.CloseDlg();
    }

    private void ShowStoreGUI()
    {
        UIManager.inst.OpenDlg("ItemStore/ItemStoreDlg",
            null, true, true, true);
    }

    /// <summary>
    /// Another kingdom needs a random teleport item and a city of level 5 or lower. In the same
    /// kingdom, &amp;&amp; binds tighter than ||, so an owned targeted item is enough on its own.
    /// </summary>
    private bool CanTeleport()
    {
        var cityData = PlayerData.inst.CityData.MyCityData;
        if (_teleportTargetLocation.K != cityData.cityLocation.K)
        {
            return ItemBag.Instance.GetItemCountByShopID(SHOPITEM_RANDOM) > 0 && cityData.level <= 5;
        }
        // Within the same kingdom a targeted teleport suffices, or a beginner one while the city
        // is level 5 or lower.
        return ItemBag.Instance.GetItemCountByShopID(SHOPITEM_TELEPORT) > 0 || ItemBag.Instance.GetItemCountByShopID(SHOPITEM_BEGINNER) > 0 && cityData.level <= 5;
    }

    private void Teleport()
    {
        long id;
        // Cross-kingdom moves consume the random item. Same-kingdom moves consume a targeted item
        // if one is owned, or else a beginner item. Both send kingdom and map coordinates as post
        // data.
        if (_teleportTargetLocation.K != PlayerData.inst.CityData.Location.K)
        {
            Hashtable postData = new Hashtable();
            postData["kingdom_id"] = _teleportTargetLocation.K;
            postData["map_x"] = _teleportTargetLocation.X;
            postData["map_y"] = _teleportTargetLocation.Y;
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(SHOPITEM_RANDOM);
            id = info.Item_InternalId;
            ItemBag.Instance.UseItem(id, 1, postData, TeleportCallback);

        }
        else
        {
            Hashtable postData = new Hashtable();
            postData["kingdom_id"] = _teleportTargetLocation.K;
            postData["map_x"] = _teleportTargetLocation.X;
            postData["map_y"] = _teleportTargetLocation.Y;
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(ItemBag.Instance.GetItemCountByShopID(SHOPITEM_TELEPORT) > 0 ? SHOPITEM_TELEPORT : SHOPITEM_BEGINNER);
            id = info.Item_InternalId;
            ItemBag.Instance.UseItem(id, 1, postData, TeleportCallback);
        }

    }
    /// <summary>
    /// Buys one targeted teleport and uses it in the same request, with the same post data as
    /// Teleport.
    /// </summary>
    private void BuyAndTeleport()
    {
        Hashtable postData = new Hashtable();
        postData["kingdom_id"] = _teleportTargetLocation.K;
        postData["map_x"] = _teleportTargetLocation.X;
        postData["map_y"] = _teleportTargetLocation.Y;

        ItemBag.Instance.BuyAndUseShopItem(SHOPITEM_TELEPORT, postData, BuyAndTeleportCallback);
    }

    void BuyAndTeleportCallback(bool ret,object data)
    {
    }

    void TeleportCallback(bool ret, object data)
    {
    }

    #region Override
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        // Without a Parameter the previous target is kept.
        if (param == null)
        {
            return;
        }

        _teleportTargetLocation = param.coordinate;    
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        panel.coordinateK.text = _teleportTargetLocation.K.ToString();
        panel.coordinateX.text = _teleportTargetLocation.X.ToString();
        panel.coordinateY.text = _teleportTargetLocation.Y.ToString();
        // The owned count refers only to targeted teleports, even when a random or beginner item
        // would be used.
        panel.ownNumber.text = string.Format("Own: {0}", ItemBag.Instance.GetItemCountByShopID(SHOPITEM_TELEPORT));

        // There are three states: an owned item shows the teleport button; a same-kingdom target
        // that can be bought shows an enabled buy button; anything else shows the buy button
        // disabled but still priced.
        if (CanTeleport())
        {
            panel.teleport.gameObject.SetActive(true);
            panel.buyAndTeleport.gameObject.SetActive(false);

        }
        else if (_teleportTargetLocation.K == PlayerData.inst.CityData.MyCityData.cityLocation.K && ItemBag.Instance.CheckCanBuyShopItem(SHOPITEM_TELEPORT,false))
        {
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(SHOPITEM_TELEPORT);
            ItemStaticInfo info2 = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);          
            panel.teleport.gameObject.SetActive(false);
            panel.buyAndTeleport.gameObject.SetActive(true);
            panel.buyAndTeleport.isEnabled = true;
            panel.goldPrice.text = ItemBag.Instance.GetShopItemPrice(SHOPITEM_TELEPORT).ToString();


        }
        else
        {
            panel.teleport.gameObject.SetActive(false);
            panel.buyAndTeleport.gameObject.SetActive(true);
            panel.buyAndTeleport.isEnabled = false;
            panel.goldPrice.text = ItemBag.Instance.GetShopItemPrice(SHOPITEM_TELEPORT).ToString();
        }



    }
    #endregion
}

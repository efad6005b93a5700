/*
 * Lets the player preview and restore stronghold decorations, showing the choice both on the city
 * stronghold and on a map-tile model of the city. OnOpen subscribes to the shop, warehouse, tab
 * bar and user and city data events, then fills both lists with castle_display items. OnShow
 * builds the tile model and focuses the camera on the stronghold, taking its BuildingDecoration.
 * Selecting an item previews it on both models, and city data updates redraw the saved decoration.
 * OnHide puts the camera back and reapplies the saved look, and OnClose disposes the lists and
 * unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System;
using I2.Loc;
using UI;
using DB;

public class BuildingDecorationDlg : Dialog
{
    public ItemsForShopNew itemsShop;
    public ItemsWarehouse itemsHouse;
    public UIButtonBar bar;
    public UILabel title;
    public UIButton cityBt;
    public UIButton kingdomBt;
    public GameObject target;
    public GameObject kingdomtarget;
    /// <summary>
    /// Set by FocusBuilding during OnShow; item selection and city updates need OnShow to have run
    /// first.
    /// </summary>
    private BuildingDecoration strongHoldDecoration;
    private CityDecorationVFX cityDecorationVFX;
    public UILabel gold;
    public UITexture targetIcon;
    public UIButton defaultButton;
    /// <summary>
    /// Last tile model created by PreLoad, kept so the next PreLoad can destroy it.
    /// </summary>
    GameObject vfx;
    public float strongholdZoomFocusDis = 0.8f;

    /// <summary>
    /// With no decoration saved, the restore request goes out at once; otherwise the player must
    /// confirm it first.
    /// </summary>
    public void OnViewDefault()
    {
        string decoration = PlayerData.inst.playerCityData.decoration;
        if (string.IsNullOrEmpty(decoration))
        {
            ViewDefault();
        }
        else
        {
            ShowWarn();
        }
    }

    void ShowWarn()
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("id_uppercase_warning", true);
        param.content = ScriptLocalization.Get("stronghold_appearance_restore_confirm_description", true);
        param.yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        param.no = ScriptLocalization.Get("id_uppercase_cancel", true);
        param.yesCallback = ViewDefault;
        param.noCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    void ViewDefault()
    {
        Hashtable hash = Utils.Hash("uid", PlayerData.inst.uid);

        RequestManager.inst.SendRequest("city:restoreDecoration", hash, (bool success, object result) =>
        {
            // Only the tile-model preview is cleared here; the stronghold's look and the default
            // button follow from OnCityUpdate when city data changes.
            cityDecorationVFX.Clear();
        }, true);
    }

    public void OnViewCity()
    {
        NGUITools.SetActive(target, false);
        NGUITools.SetActive(kingdomBt.gameObject, true);
        NGUITools.SetActive(cityBt.gameObject, false);
    }

    void AddBuilding(string path,GameObject parent)
    {
        GameObject buildingGo = AssetManager.Instance.HandyLoad(path, null) as GameObject;
        NGUITools.SetActive(parent,true);
        if (null != buildingGo)
        {
            Clear();

            GameObject go = NGUITools.AddChild(parent, buildingGo);
            strongHoldDecoration = go.AddComponent<BuildingDecoration>();
            UI2DSprite sprite = go.GetComponent<UI2DSprite>();
            // A fixed width of 512 and a 2x local scale size the loaded building inside parent.
            sprite.width = 512;
            Vector3 localScale = go.transform.localScale;
            localScale.x = 2f;
            localScale.y = 2f;
            go.transform.localScale = localScale;
        }
    }

    public void OnViewKingdom()
    {
        NGUITools.SetActive(target, true);
        NGUITools.SetActive(kingdomBt.gameObject, false);
        NGUITools.SetActive(cityBt.gameObject, true);
    }

    public void OnItemSelected(long itemId)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        // Items without Param1 are ignored; Param1 is the decoration id sent to both previews.
        if (info != null && !string.IsNullOrEmpty(info.Param1))
        {
            strongHoldDecoration.PreView(info.Param1);
            cityDecorationVFX.UpdateUI(info.Param1, PlayerData.inst.playerCityData.level);
        }
    }

    public void OnAddGoldClicked()
    {
        Utils.PopUpCommingSoon();
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        AddEventHandler();

        // Handlers are attached before the tab is set, so a selection event raised here would
        // reach SetView.
        bar.SelectedIndex = 0;

        UpdateUI();
        
    }

    void FocusBuilding()
    {
        CitadelSystem.inst.FocusConstructionBuilding(CitadelSystem.inst.MStronghold.gameObject, targetIcon, 3000f);
        strongHoldDecoration = CitadelSystem.inst.MStronghold.gameObject.GetComponent<BuildingDecoration>();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        PreLoad();

        FocusBuilding();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        CitadelSystem.inst.MoveCameraBackToNormal();
        // Drops any unsaved preview by clearing the flag and redrawing the decoration stored on
        // the city.
        strongHoldDecoration.ClearFlag();
        strongHoldDecoration.UpdateUI(PlayerData.inst.playerCityData.decoration, 1f);
    }

    void PreLoad()
    {
        string path = string.Empty;
        CityData cityData = PlayerData.inst.playerCityData;
        // Stronghold level minus one, clamped to the prefab array: level 1 gives index 0, level 0
        // also gives 0, and levels past the end of the array use its last prefab.
        long cityIndex = Math.Min(Math.Max(0, cityData.buildings.level_stronghold - 1), MapUtils.CityPrefabNames.Length - 1);
        path = "Prefab/Tiles/" + MapUtils.CityPrefabNames[cityIndex];

        GameObject buildingGo = AssetManager.Instance.HandyLoad(path, null) as GameObject;
        if (buildingGo)
        {
            // Only one tile model is kept under kingdomtarget; the previous one is destroyed
            // before duplicating.
            if (vfx != null)
            {
                UnityEngine.Object.Destroy(vfx);
            }
            GameObject go = Utils.DuplicateGOB(buildingGo, kingdomtarget.transform);
            vfx = go;
            cityDecorationVFX = go.GetComponent<CityDecorationVFX>();
            Vector3 localScale = kingdomtarget.transform.localScale;
            // GetScale receives the clamped index, not the level.
            localScale.x = localScale.y = GetScale(cityIndex);

            kingdomtarget.transform.localScale = localScale;
        }

        cityDecorationVFX.UpdateUI(PlayerData.inst.playerCityData.decoration, PlayerData.inst.playerCityData.level);
    }

    /// <summary>
    /// Values up to 12 give 4, values from 13 to 15 give 3, and larger ones give 2.2; a level 14
    /// stronghold has index 13 and so gets scale 3.
    /// </summary>
    float GetScale(long level)
    {
        if (level <= 12)
        {
            return 4;
        }
        else if (level <= 15)
        {
            return 3;
        }

        return 2.2f;
    }


    private void OnUserDataUpdate(long uid)
    {
        // Updates for other users are ignored.
        if (uid == PlayerData.inst.uid)
        {
            UserData userdata = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
            gold.text = Utils.FormatThousands(userdata.currency.gold.ToString());
        }


    }

    void AddEventHandler()
    {
        itemsShop.OnItemSelected += OnItemSelected;
        itemsHouse.OnItemSelected += OnItemSelected;
        bar.OnSelectedHandler += OnSelectedViewChange;

        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;

        DBManager.inst.DB_City.onDataUpdate += OnCityUpdate;
    }

    void OnCityUpdate(long cityID)
    {
        // Reapplies the saved decoration to both previews, replacing any item preview, and shows
        // the default button only when a decoration is saved.
        if (PlayerData.inst.playerCityData.cityId == cityID)
        {
            strongHoldDecoration.PreView(PlayerData.inst.playerCityData.decoration);
            cityDecorationVFX.UpdateUI(PlayerData.inst.playerCityData.decoration, PlayerData.inst.playerCityData.level);
            NGUITools.SetActive(defaultButton.gameObject, !string.IsNullOrEmpty(PlayerData.inst.playerCityData.decoration));
        }
    }

    void RemoveEventHandler()
    {
        itemsShop.OnItemSelected -= OnItemSelected;
        itemsHouse.OnItemSelected -= OnItemSelected;
        bar.OnSelectedHandler -= OnSelectedViewChange;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        DBManager.inst.DB_City.onDataUpdate -= OnCityUpdate;
    }

    private void UpdateUI()
    {
        NGUITools.SetActive(defaultButton.gameObject, !string.IsNullOrEmpty(PlayerData.inst.playerCityData.decoration));
        title.text = ScriptLocalization.Get("stronghold_uppercase_appearance",true);
        itemsShop.SetData(ItemBag.ItemType.castle_display);
        itemsHouse.SetData(ItemBag.ItemType.castle_display);
        UserData userdata = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
        gold.text = Utils.FormatThousands(userdata.currency.gold.ToString());
    }

    void OnSelectedViewChange(int index)
    {
        SetView();
    }

    /// <summary>
    /// Tab 0 shows the shop list and tab 1 the warehouse; any other index hides both.
    /// </summary>
    void SetView()
    {
        NGUITools.SetActive(itemsShop.gameObject, bar.SelectedIndex == 0);
        NGUITools.SetActive(itemsHouse.gameObject, bar.SelectedIndex == 1);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        Clear();

        RemoveEventHandler();
    }

    void Clear()
    {
        itemsShop.Dispose();
        itemsHouse.Dispose();
    }

}

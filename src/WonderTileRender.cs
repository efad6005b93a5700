/*
 * Draws one kingdom tile on the world map from a WonderData and handles its click. seedData fills
 * the icon, name, king line, group, flags and relocation marks. In relocation mode, OnClicked
 * first checks that the kingdom has room, is not the player's own, has relocation data and passes
 * ServerRelocationManager's conditions. It then sets IsRelocating, and in every mode that gets
 * this far it passes the kingdom id to onClicked.
 */
using UnityEngine;
using I2.Loc;
using System;
using System.Collections.Generic;
using DG.Tweening;
using KingdomMap;
using UI;

public class WonderTileRender : MonoBehaviour
{
    private const string prebuildingname = "Texture/WorldMap/worldmap_stronghold_";
    public UITexture wonderIcon;
    public UILabel wonderName;
    public UILabel kingName;
    public UISprite kingflag;
    public GameObject hotflag;
    public GameObject selfflag;
    public UILabel GroupName;

    public UISprite SpriteRelocationState;
    public GameObject GoRelocationEffect;

    public WonderData data;

    public ServerRelocationData relocationData;

    public Action<long> onClicked;
    public void seedData(WonderData data)
    {
        this.data = data;

        relocationData = ServerRelocationManager.Instance.GetRelocationData(data.kid);

        BuilderFactory.Instance.HandyBuild(wonderIcon, (prebuildingname + data.wonderIcon), null);
        if (string.IsNullOrEmpty(data.wonderName))
        {
            // Without a wonder name, the localized kingdom label stands in, giving "<kingdom
            // label> #12" for kid 12.
            wonderName.text = string.Format("{0} #{1}", Utils.XLAT("id_kingdom"), data.kid);
        }
        else
        {
            wonderName.text = string.Format("{0} #{1}", data.wonderName, data.kid);
        }
        // Cleared first so a tile seeded again does not keep an earlier king.
        this.kingName.text = string.Empty;
        if (data.kingName != null)
        { 
            this.kingName.text = I2.Loc.ScriptLocalization.Get("id_king", true) + data.kingName;
        }
        // An empty group name leaves the label's earlier text in place.
        if (!string.IsNullOrEmpty(data.GroupName))
        {
            GroupName.text = data.GroupName;
        }

        // Kingdom occupied
        if (data.kingdomColonizedBy > 0)
        {
            // An occupied kingdom replaces the king line with the occupied-by text, filling
            // parameter "0" with the occupier, and turns the label red.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", data.kingdomColonizedBy.ToString());
            this.kingName.text = I2.Loc.ScriptLocalization.GetWithPara("kingdom_status_occupied_by", param);
            this.kingName.color = Color.red;
        }

        kingflag.spriteName = data.FlagIconPath;
        hotflag.SetActive(data.ishot == 1);
        // Marks the kingdom that holds the player's city.
        selfflag.SetActive(PlayerData.inst.playerCityData.cityLocation.K == data.kid);

        UpdateRelocation();
    }

    public void OnClicked()
    {
        if (WorldSystem.Instance.DisplayState == WorldSystem.State.Relocation)
        {
            // In relocation mode each failed check ends the click before onClicked. Only the
            // conditions check shows no toast here.
            if (WorldMapData.Instance.CheckKingdomFull(data.kid))
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_kingdom_full"));
                return;
            }

            if (data.kid == PlayerData.inst.userData.world_id)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_already_here"));
                return;
            }

            if (relocationData == null)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_event_relocate_kingdom_no_portal"));
                return;
            }

            if (!ServerRelocationManager.Instance.CheckRelocationConditions())
            {
                return;
            }

            ServerRelocationManager.Instance.IsRelocating = true;
        }
        if(onClicked != null)
        {
            onClicked(this.data.kid);
        }
        
    }

    private void UpdateRelocation()
    {
        var isRelocationState = WorldSystem.Instance.DisplayState == WorldSystem.State.Relocation;
        // showInfo needs relocation data for a kingdom other than the player's world. In
        // relocation mode only such tiles show the state sprite and effect and keep colour; other
        // tiles are greyed.
        var showInfo = relocationData != null && relocationData.WorldID != PlayerData.inst.userData.world_id;
        SpriteRelocationState.gameObject.SetActive(isRelocationState && showInfo);
        GoRelocationEffect.SetActive(isRelocationState && showInfo);

        if (isRelocationState)
        {
            if (relocationData != null)
            {
                SpriteRelocationState.spriteName = ServerRelocationManager.Instance.GetKingdomStateIcon(relocationData.State);
            }
            if (showInfo)
            {
                GreyUtility.Normal(wonderIcon.gameObject);
            }
            else
            { 
                GreyUtility.Grey(wonderIcon.gameObject);
            }

        }
    }

}

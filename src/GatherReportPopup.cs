/*
 * Shows a gathering report. It draws the header image and then fills three sections from the
 * popup's hashtable. ConfigInfo sets the tile title, ConfigResources sets the resource block, and
 * ConfigReward sets the rewards block. Each section is hidden or left blank when its keys are
 * missing. OnLocationClicked jumps to the map position stored in the mail.
 */
using System.Collections;
using UI;
using UnityEngine;

public class GatherReportPopup : BaseReportPopup
{
    private WarMessage message;
    public UILabel tileNameLabel;
    public ResourceComponent resourceComponent;
    public GatherItemComponent gatherItemComponent;
    public GameObject items;
    public TableContainer tableContainer;

    private void Init()
    {
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/gather_report_header", null, true, false);

        ConfigInfo();
        ConfigResources();
        ConfigReward();

        tableContainer.ResetPosition();
    }

    private void ConfigInfo()
    {
        // The label stays empty when "resource_id" is missing or has no matching tile statistics
        // entry.
        if (param.hashtable.ContainsKey("resource_id"))
        {
            long resourceId = Utils.TryParseLong(param.hashtable, "resource_id");
            Tile_StatisticsInfo info = ConfigManager.inst.DB_Tile_Statistics.GetData(resourceId);
            if (info != null)
            {
                tileNameLabel.text = "Lv." + info.Level + " " + Utils.XLAT(info.Tile_Name_LOC_ID);
            }
            else
            {
                tileNameLabel.text = string.Empty;
            }
        }
        else
        {
            tileNameLabel.text = string.Empty;
        }
    }

    private void ConfigResources()
    {
        // A missing key, or a value that is not a Hashtable, gives null and hides the resource
        // block.
        Hashtable consumption = param.hashtable["resource"] as Hashtable;
        if (consumption != null)
        {
            resourceComponent.FeedData<ResourceComponentData>(consumption);
            resourceComponent.gameObject.SetActive(true);
        }
        else
        {
            resourceComponent.gameObject.SetActive(false);
        }
    }

    private void ConfigReward()
    {
        // Any one of the three keys shows the block. Keys that are missing then reach the
        // component as null through the as casts.
        if (param.hashtable.ContainsKey("dragon_attr") ||
            param.hashtable.ContainsKey("rewards") ||
            param.hashtable.ContainsKey("kingdom_coin"))
        {
            items.SetActive(true);
            gatherItemComponent.FeedData(new GatherItemComponentData(param.hashtable["dragon_attr"] as Hashtable, param.hashtable["rewards"] as Hashtable, param.hashtable));
        }
        else
        {
            items.SetActive(false);
        }
    }

    public void OnLocationClicked()
    {
        // The position comes from the mail object, not from the hashtable.
        WarMessage message = param.mail as WarMessage;
        GoToTargetPlace(message.k, message.x, message.y);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
}

/*
 * Shows a player card with portrait, kingdom coordinates, alliance tag and name, level, city
 * defence, troop total and rally-leader flag. Init hides the object when the data is not
 * DefaultPlayerComponentData. OnGotoOwnerClick parses the stored k, x and y strings and refuses
 * with a toast when the kingdom cannot be reached. Otherwise it sets a pending map jump, loads the
 * world map when not already in PVP mode, and closes the open popups and dialog.
 */
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using UI;

public class DefaultPlayerComponent : ComponentRenderBase
{
    public UITexture iconTexture;
    public UILabel kxyLabel;
    public UILabel cityDefenceLabel;
    public UILabel playerLabel;
    public UILabel lvLabel;
    public UILabel troopAmountLabel;
    public UILabel leaderFlag;

    /// <summary>
    /// Inspector fallbacks, shown when the data has no level or city_defence.
    /// </summary>
    public string lv;
    public string cityDefence;

    /// <summary>
    /// Set by Init and read again by OnGotoOwnerClick.
    /// </summary>
    private DefaultPlayerComponentData d;
    public DefaultPlayerComponentData PlayerData
    {
        get
        {
            return d;
        }
    }
    public override void Init()
    {
        base.Init();


        d = this.data as DefaultPlayerComponentData;
        if (null == d)
        {
            this.gameObject.SetActive(false);
            return;
        }

        

        // The portrait string is parsed to a number to build the portrait path, and icon is passed
        // along for the custom icon.
        long _tmpLid = 0;
        DB.DatabaseTools.UpdateData(d.portrait, ref _tmpLid);

        CustomIconLoader.Instance.requestCustomIcon(iconTexture,
            DB.UserData.BuildPortraitPath(_tmpLid), d.icon);
        LordTitlePayload.Instance.ApplyUserAvator(iconTexture, d.lordTitleId);

        // Coordinates appear only when the kingdom is set, and they are wrapped in NGUI underline
        // markup. For example, x "10" and y "20" give "[u]X:10 Y:20[-]".
        if (!string.IsNullOrEmpty(d.k))
        {
            kxyLabel.text = string.Format("[u]X:{0} Y:{1}[-]", d.x, d.y);
        }
        else
        {
            kxyLabel.text = string.Empty;
        }

        // The inspector field cityDefence set just below replaces this value only when the data carries none.
        cityDefenceLabel.text = d.city_defence;

        // For example, acronym "ABC" gives "(ABC)Name", while an empty acronym gives just the
        // name.
        playerLabel.text = string.Format("{0}{1}",
            (string.IsNullOrEmpty(d.acronym) ? string.Empty : "(" + d.acronym + ")"), d.user_name);

        // Starts from the inspector text, and a non-empty d.level replaces it below.
        lvLabel.text = lv;
        cityDefenceLabel.text = string.IsNullOrEmpty(d.city_defence) ? cityDefence : d.city_defence;
        if (!string.IsNullOrEmpty(d.level))
        {
            lvLabel.text = d.level;
        }
		// troopAmountLabel is optional and is filled only when both the label and the amount
		// exist.
		if(!string.IsNullOrEmpty(d.troopAmount)
		   	&& troopAmountLabel != null)
		{
			troopAmountLabel.text = Utils.XLAT("id_total_troops") + d.troopAmount;
		}
        // leaderFlag is optional; when present it shows the localized leader text only for
        // super_defend data.
        if (d.super_defend)
        {
            if (null != leaderFlag)
            {
                NGUITools.SetActive(leaderFlag.gameObject, true);
                leaderFlag.text = Utils.XLAT("march_mega_rally_leader_name");
            }
        }
        else
        {
            if (null != leaderFlag)
            {
                NGUITools.SetActive(leaderFlag.gameObject, false);
            }
        }
    }

    public void OnGotoOwnerClick()
    {
        long k = 0;
        long x = 0;
        long y = 0;

        DB.DatabaseTools.UpdateData(d.k, ref k);
        DB.DatabaseTools.UpdateData(d.x, ref x);
        DB.DatabaseTools.UpdateData(d.y, ref y);

        // For a different kingdom, a three-second toast is shown and nothing else changes.
        if (!MapUtils.CanGotoTarget(k))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3.0f);
            return;
        }
        // The target is stored before any map load is started.
        PVPMap.PendingGotoRequest = new Coordinate(k, x, y);

        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            CitadelSystem.inst.OnLoadWorldMap();
        }

        UIManager.inst.CloseAllPopup();
        UIManager.inst.CloseDlg();
    }
}

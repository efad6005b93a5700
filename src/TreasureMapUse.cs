using System.Collections;
using I2.Loc;
using UI;

/// <summary>
/// Using a treasure map: the server lays a dig site on the kingdom map and answers with where; the
/// map is opened there with the site's touch circle.
/// </summary>
public class TreasureMapUse : ItemBaseUse
{
    public TreasureMapUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public TreasureMapUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        if (!ItemBag.CanUseInItemBag(Info.internalId))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_foreigner_cannot_use_item", true), null, 3f);
            return;
        }
        ItemBag.Instance.UseItem(Info.internalId, 1, null, (ret, data) =>
        {
            if (ret)
            {
                Coordinate site;
                if (TryGetLocation(data, out site))
                {
                    ShowSite(site);
                }
            }
            if (resultHandler != null)
            {
                resultHandler(ret, data);
            }
        });
    }

    /// <summary>
    /// The dig site's place in the answer: its "location" table or its own k/x/y.
    /// </summary>
    static bool TryGetLocation(object data, out Coordinate site)
    {
        site = new Coordinate();
        Hashtable reply = data as Hashtable;
        if (reply == null)
        {
            return false;
        }
        if (reply.ContainsKey("location") && site.Decode(reply["location"]))
        {
            return true;
        }
        return site.Decode(reply);
    }

    static void ShowSite(Coordinate site)
    {
        UIManager.inst.CloseAllPopup();
        UIManager.inst.CloseDlg();
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.GotoLocation(site, true);
            });
        }
        else
        {
            PVPSystem.Instance.Map.GotoLocation(site, true);
        }
    }
}

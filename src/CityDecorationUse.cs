/*
 * Confirms use of a castle display item in a yes/no box, then consumes one through ItemBag. On
 * success it moves the map view to the player's own city tile.
 */
using I2.Loc;
using UI;

public class CityDecorationUse : ItemBaseUse
{
    public CityDecorationUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public CityDecorationUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("id_uppercase_confirm", true);
        param.content = ScriptLocalization.Get("item_use_warning", true);
        param.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = ScriptLocalization.Get("id_uppercase_no", true);
        param.yesCallback = OnUseCityDecroation;
        param.noCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    void OnUseCityDecroation()
    {
        // The resultHandler given to CustomUse is not forwarded. Only a successful use jumps to
        // the city.
        ItemBag.Instance.UseItem(Info.internalId, 1, null, (ret, d) =>
        {
            if (ret)
            {
                GotoMyCity();
            }
        });
    }

    ///go to cureent city
    void GotoMyCity()
    {
        // Copies the city's kingdom, x and y into a tile so LinkerHub can navigate to it.
        LPTile t = new LPTile();
        t.k = PlayerData.inst.playerCityData.cityLocation.K;
        t.x = PlayerData.inst.playerCityData.cityLocation.X;
        t.y = PlayerData.inst.playerCityData.cityLocation.Y;

        LinkerHub.Instance.LHGotoTile(t);
    }
}

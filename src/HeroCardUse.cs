/*
 * Opens a hero card by sending the item's internal id to Legend:openHeroCard. On success it parses
 * the response into a HeroRecruitPayload and shows the first recruited hero in the lucky draw
 * dialog. The dialog is shown with buttons and toast turned off and gold recruit data. A failed
 * request does nothing, and resultHandler is never called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class HeroCardUse : ItemBaseUse
{
    public HeroCardUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public HeroCardUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        Hashtable data = new Hashtable();
        data.Add("item_id", Info.internalId);
        MessageHub.inst.GetPortByAction("Legend:openHeroCard").SendRequest(data, (bool ret, object result) =>
        {
            if (ret)
            {
                HeroRecruitPayload payload = new HeroRecruitPayload();
                payload.Initialize(result);
                List<HeroRecruitPayloadData> _dataList = payload.GetPayloadData();
                // Only the first payload entry is shown; any further entries are ignored.
                if (_dataList != null && _dataList[0] != null)
                {
                    HeroRecruitLuckyDrawDialog.Parameter parameter = new HeroRecruitLuckyDrawDialog.Parameter();
                    parameter.heroPayload = _dataList[0];
                    parameter.showButton = false;
                    parameter.heroRecruitData = new HeroRecruitDataGold();
                    parameter.needToast = false;
                    UIManager.inst.OpenDlg("HeroCard/HeroRecruitLuckyDrawDialog", parameter, true, true, true);
                }
            }
        }, true);
    }
}

/*
 * Shows one recruitable legend card and handles recruiting it. SeedData stores the card data,
 * loads the image, reads the dragon lair level and current silver into fields, and colours the
 * labels by whether each requirement is met. OnCardClicked checks those cached values again, then
 * the legend count and slot limits, and only then sends the recruit request. The callback shows a
 * toast and reports the card's wrap and real indices to recruiteSuccess. SeedData must run before
 * either click handler, because both read _data.
 */
using System;
using System.Collections;
using UnityEngine;
using DB;
using UI;
using I2.Loc;

#region Legend Card
public class LegendCard : MonoBehaviour
{

    /// <summary>
    /// Config values for one card: reqLvl is compared with the dragon lair level and reqCoin with
    /// the player's silver.
    /// </summary>
    public class Data
    {
        public long configId;
        public string image;
        public string name;
        public int reqLvl;
        public long reqCoin;
    }

    public UITexture card;
    public UILabel reqLvlLbl;
    public UILabel reqCoinLbl;
    public GameObject infoBtn;

    private Data _data;
    private long curLvl;
    private long silver;

    /// <summary>
    /// wrapIndex and realIndex are not read here; they are handed back unchanged through
    /// recruiteSuccess so the list owner can locate this card.
    /// </summary>
    public int wrapIndex;
    public int realIndex;
    /// <summary>
    /// Invoked only after a successful recruit, with this card's GameObject, wrapIndex and
    /// realIndex.
    /// </summary>
    public System.Action<GameObject, int, int> recruiteSuccess;
    public void SeedData(Data data)
    {
        _data = data;
        BuilderFactory.Instance.HandyBuild(card, data.image, null, true, false, string.Empty);

        // The building level read here is the gate used both for the label colour below and later
        // in OnCardClicked.
        BuildingController controler = CitadelSystem.inst.GetBuildingByType("dragon_lair");
        if (null != controler)
        {
            curLvl = controler.mBuildingItem.mLevel;
        }

        // The label shows the legend name and not the level; it turns red when the lair level is
        // below reqLvl, e.g. level 3 against reqLvl 5.
        reqLvlLbl.text = data.name;
        if (curLvl < data.reqLvl)
        {
            reqLvlLbl.color = Color.red;
        }
        else
        {
            reqLvlLbl.color = Color.white;
        }

        // Silver is cached as a long; OnCardClicked compares against this snapshot rather than
        // reading it again.
        silver = (long)(PlayerData.inst.playerCityData.resources.GetCurrentResource(DB.CityResourceInfo.ResourceType.SILVER));
        
        if (data.reqCoin > silver)
        {
            // [ff0000]...[-] is NGUI colour markup, so only the required amount turns red when
            // silver is short; the owned amount stays uncoloured.
            reqCoinLbl.text = "[ff0000]" + Utils.FormatShortThousands(data.reqCoin) + "[-]/" + Utils.FormatShortThousandsLong(silver);
        }
        else
        {
            reqCoinLbl.text = Utils.FormatShortThousands(data.reqCoin) + "/" + Utils.FormatShortThousandsLong(silver);
        }

        //这是一个占位符，占位显示的时候 给他隐藏信息按钮
        if ("Texture/Legend/Image/card_hero_locked" == data.image)
        {
            infoBtn.SetActive(false);
        }
        else
        {
            infoBtn.SetActive(true);
        }
    }

    public void Clear()
    {
        // Releases the texture that SeedData built into the card.
        BuilderFactory.Instance.Release(card);
    }

    public void Reset()
    {
        transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Checks run in order: too low a lair level returns silently, too little silver opens the
    /// silver resource HUD, a full legend count blocks the recruit, and only then is the request
    /// sent.
    /// </summary>
    public void OnCardClicked()
    {
        if (curLvl < _data.reqLvl)
        {
            return;
        }

        if (silver < _data.reqCoin)
        {
            GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.SILVER);
            return;
        }
         
		// When the legend count is full, a toast is shown if the slots are also at their maximum;
		// otherwise the player is offered more slots through the GetMoreLegend popup.
		if(DBManager.inst.DB_Legend.IsMaxLegendCount()){
            if (DBManager.inst.DB_Legend.IsMaxSlot())
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("legend_max_slot",true), null, 3f, false);
            }
            else
            {
                GetMoreLegendDlg.GetMoreSlotDialogParamer tParam = new GetMoreLegendDlg.GetMoreSlotDialogParamer();
                UIManager.inst.OpenPopup("GetMoreLegend", tParam);
            }

			return;
		}
        // The request names the tavern building, although the level gate above comes from the
        // dragon lair.
        Hashtable request = new Hashtable();
        request.Add("city_id", PlayerData.inst.cityId);
        request.Add("building_id", CityManager.inst.mTavern.mID);
        request.Add("legend_config_id", _data.configId);
        request.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("Legend:recruit").SendRequest(request, RecruiteCallBack, true);
    }

    private void RecruiteCallBack(bool success, object result)
    {
        if (success)
        {
            String text = ScriptLocalization.Get("toast_summon_success", true);
            // The success text's placeholder is filled from reqLvlLbl, which holds the legend
            // name.
            text = string.Format(text, reqLvlLbl.text);
            UIManager.inst.toast.Show(text, null, 3f, false);
            if (recruiteSuccess != null)
            {
                recruiteSuccess(this.gameObject, this.wrapIndex, this.realIndex);
            }
        }
    }

    /// <summary>
    /// Opens the recruit dialog for this card's configId; this needs SeedData to have run first.
    /// </summary>
    public void OnInfoClicked()
    {
        LegendRecruitDlg.LegendRecruitDlgParameter param = new LegendRecruitDlg.LegendRecruitDlgParameter();
        param.legendConfigId = _data.configId;
        UIManager.inst.OpenDlg("Legend/LegendRecruitDlg", param, true, true, true);
    }

}
#endregion

/*
 * Shows the status of a wonder or one of its towers in a tabbed popup. OnOpen stores the kingdom
 * and tower ids. LoadData picks the unopened or normal panel and requests wonder or tower data
 * from the server. The callback builds the matching StateUIBaseData, fills the occupation tab and
 * header, then hooks the tab bar and selects tab 0. Update keeps the remaining-time label current
 * each frame, and isDestroy stops a late server reply from touching a destroyed popup.
 */
using UnityEngine;
using DB;
using I2.Loc;
using UI;

public class WonderStatePopup : Popup
{
    public UILabel title;
    public UIButtonBar bar;
    public GameObject[] contents;
    public UILabel desc;
    public UILabel remainTime;
    public WonderOccupyDetail occupy;
    public WonderRecordDetail recoders;
    public WonderHallOfFameDetail hallOfFame;
    private StateUIBaseData data;
    private long worldId;
    private long towerId;

    public GameObject normal;
    public GameObject unOpen;
    public UILabel unopenLabel;
    public GameObject content;

    public UITexture image;
    object payload;
    bool isDestroy = false;


    bool isWonder = true;
   
    /// <summary>
    /// A townerId above 0 opens the tower view; 0 opens the wonder view of worldId.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public long worldId;
        public long townerId;
    }

    void HildeTabContents()
    {
        for (int i = 0; i < contents.Length; ++i)
        {
            NGUITools.SetActive(contents[i], false);
        }
    }

    /// <summary>
    /// Tab 0 needs no setup because UpdateUI fills the occupation detail; tabs 1 and 2 reload their
    /// detail on every selection. index must be a valid contents slot.
    /// </summary>
    void OnSelectedItem(int index)
    {
        switch (index)
        {
            case 0:
                break;
            case 1:
                recoders.SetData(data);
                break;
            case 2:
                hallOfFame.SetData(data);
                break;
        }

        HildeTabContents();
        NGUITools.SetActive(contents[index], true);
    }

    void AddEventHandler()
    {
        // Assignment rather than +=, so repeated loads replace the handler instead of stacking it.
        bar.OnSelectedHandler = OnSelectedItem;
    }

    void RemoveEventHandler()
    {
        bar.OnSelectedHandler = null;
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    void Clear()
    {
        payload = null;
        occupy.Clear();
        recoders.Clear();
        hallOfFame.Clear();
        BuilderFactory.Instance.Release(image);
    }
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        
        Parameter orgEnlargeParam = orgParam as Parameter;
        worldId = orgEnlargeParam.worldId;
        towerId = orgEnlargeParam.townerId;
        LoadData(orgEnlargeParam.worldId, orgEnlargeParam.townerId);

        BuilderFactory.Instance.Build(image, "Texture/GUI_Textures/avalon_state_top_banner",null,true,false,true);
    }

    void OnDestroy()
    {
        isDestroy = true;
    }

    void LoadData(long worldId, long townerId = 0)
    {
        string url = "wonder:loadWonderData";
        var param = Utils.Hash("kingdom_id", worldId);

        WonderData worderData = DBManager.inst.DB_Wonder.Get(worldId);
        // An unopened wonder shows the intro text, or the coming-soon text when a tower was
        // requested.
        if(worderData != null && worderData.State == "unOpen")
        {
            string desc = "throne_introduction_description";
            if (townerId > 0)
            {
                desc = "throne_coming_soon_announcement";
            }
            unopenLabel.text = ScriptLocalization.Get(desc,true);
            NGUITools.SetActive(unOpen, true);
            NGUITools.SetActive(normal, false);
        }
        else
        {
            NGUITools.SetActive(unOpen, false);
            NGUITools.SetActive(normal, true);
        }

        // Tower requests use their own endpoint and add tower_id to the same kingdom_id hash.
        if (townerId > 0)
        {
            isWonder = false;
            url = "wonder:loadWonderTowerData";
            param.Add("tower_id", townerId);
        }

        RequestManager.inst.SendRequest(url, param, OnLoadDataCallback);
    }

    void OnLoadDataCallback(bool success, object result)
    {
        // The reply can arrive after the popup is destroyed; nothing is touched in that case.
        if(isDestroy)
        {
            return;
        }
        payload = result;
        // data must exist before UpdateUI reads its Title, RemainTime and Desc, and the bar
        // handler is attached before tab 0 is chosen.
        CreateData();
        UpdateUI();
        AddEventHandler();
        bar.SelectedIndex = 0;
    }

    void CreateData()
    {
        data = null;
        // A tower id takes precedence over the world id; with both at 0, data stays null and
        // Update does nothing.
        if(towerId > 0)
        {
            WonderTowerData towerData = DBManager.inst.DB_WonderTower.Get(towerId,worldId);
            data = new TowerStateUIData();
            data.Data = towerData;
        }
        else if(worldId > 0)
        {
            WonderData wonderData = DBManager.inst.DB_Wonder.Get(worldId);
            data = new WonderStateUIData();
            data.Data = wonderData;
        }
    }

    void UpdateUI()
    {
        if(isDestroy)
        {
            return;
        }
        NGUITools.SetActive(content, true);

        occupy.SetData(data, payload);

        title.text = data.Title;
        remainTime.text = Utils.FormatTime(data.RemainTime, false, false, true);
        desc.text = data.Desc;

    }

    void Update()
    {
        if(isDestroy || data == null)
        {
            return;
        }
        WonderData worderData = DBManager.inst.DB_Wonder.Get(worldId);
        // While a fighting wonder has no owning alliance, the label shows the fixed 28800 seconds;
        // otherwise it shows the data's RemainTime. With no wonder record the label is left as is.
        int totalSeconds = 28800;
        if (worderData != null)
        {
            if (worderData.State == "fighting")
            {
                if (worderData.OWNER_ALLIANCE_ID > 0)
                {
                    totalSeconds = data.RemainTime;
                }
                else
                {
                    totalSeconds = 28800;
                }
            }
            else
            {
                totalSeconds = data.RemainTime;
            }

            remainTime.text = Utils.FormatTime(totalSeconds, false, false, true);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        Clear();
        RemoveEventHandler();
        data = null;
    }
}

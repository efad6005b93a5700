/*
 * Popup that lets the player ask the alliance for an amount of one resource type. OnOpen reads the
 * type and a caller callback from Parameter and subscribes to the progress bar. It then loads four
 * per-type caps from game config and picks the cap, icon and name key for the type. Bar changes
 * store a clamped currentCount; Send posts the type and amount to the "Alliance:askForTradeHelp"
 * action. A successful reply is forwarded to the caller's callback and closes the popup, and
 * OnClose unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class ResourceRequestPopup : UI.Popup
{
    public UILabel title;
    public UISprite resourceIcon;
    public UILabel resourceNameLabel;
    public UILabel requestCount;
    public UILabel totalCount;
    public StandardProgressBar progressBar;
    public UIInput input;

    //单项最大值控制
    private long maxCount;
    //当前请求值
    private long currentCount;

    //foodlimit
    private long foodRequestMax;
    //woodlimit
    private long woodRequestMax;
    //orelimit
    private long oreReqeuestMax;
    //silverlimit
    private long silverReqeustMax;

    //当前要请求的资源类型
    private string type;
    //对应资源的种类图标
    private string iconName;
    //对应资源名
    private string resourceName;
    //回调
    private Action<bool, object> requestCallbackEvent;
    
    public class Parameter : UI.Popup.PopupParameter
    {
        public string scourceType;
        public Action<bool, object> RequestCallbackEvent;
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        // Without a parameter the popup opens with no subscription and no data loaded.
        if (orgParam == null)
            return;
        ResourceRequestPopup.Parameter parameter = orgParam as ResourceRequestPopup.Parameter;
        type = parameter.scourceType;
        requestCallbackEvent = parameter.RequestCallbackEvent;
        progressBar.onValueChanged += OnProgressBarValueChanged;
        InitDatas();
        UpdateUI();
        
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        progressBar.onValueChanged -= OnProgressBarValueChanged;
    }

    private static Dictionary<string, int> bes;
    private void InitDatas()
    {
        //读取配置单格上限
        var foodConfig = ConfigManager.inst.DB_GameConfig.GetData("marketplace_food_single_request_max");
        // A missing config key leaves the cap at its existing value, which is 0 on a fresh
        // instance.
        if (null != foodConfig)
            foodRequestMax = foodConfig.ValueLong;

        var woodConfig = ConfigManager.inst.DB_GameConfig.GetData("marketplace_wood_single_request_max");
        if (null != woodConfig)
            woodRequestMax = woodConfig.ValueLong;

        var oreConfig = ConfigManager.inst.DB_GameConfig.GetData("marketplace_ore_single_request_max");
        if (null != oreConfig)
            oreReqeuestMax = oreConfig.ValueLong;

        var silverConfig = ConfigManager.inst.DB_GameConfig.GetData("marketplace_silver_single_request_max");
        if (null != silverConfig)
            silverReqeustMax = silverConfig.ValueLong;

        // A type other than these four leaves maxCount, iconName and resourceName unchanged.
        switch (type)
        {
            case "food":
                maxCount = foodRequestMax;
                iconName = "food_icon";
                resourceName = "id_food";
                break;
            case "wood":
                maxCount = woodRequestMax;
                iconName = "wood_icon";
                resourceName = "id_wood";
                break;
            case "ore":
                maxCount = oreReqeuestMax;
                iconName = "ore_icon";
                resourceName = "id_ore";
                break;
            case "silver":
                maxCount = silverReqeustMax;
                iconName = "silver_icon";
                resourceName = "id_silver";
                break;
        }
        // The bar starts at 1, unlike the 0-based bar in RequestPageRender.
        progressBar.Init(1,maxCount);
    }

    private void UpdateUI()
    {
        title.text = Utils.XLAT("marketplace_resource_needs_name");
        requestCount.text = Utils.XLAT("marketplace_item_trade_request_quantity_status");
        resourceNameLabel.text = Utils.XLAT(resourceName);
        
        totalCount.text = string.Format("/{0}", Utils.FormatShortThousandsLong(maxCount));
        resourceIcon.spriteName = iconName;
    }

    public void OnSendBtnClicked()
    {
        Hashtable postData = new Hashtable();
        postData["class"] = type;
        // currentCount is set only by bar change events, so it is 0 on a fresh instance if none
        // has fired.
        postData["amount"] = currentCount;
        MessageHub.inst.GetPortByAction("Alliance:askForTradeHelp").SendRequest(postData,OnRequestCallback);
    }

    private void OnRequestCallback(bool ret, object data)
    {
        // On failure, or with no callback attached, the popup stays open.
        if (ret && requestCallbackEvent != null)
        {
            requestCallbackEvent(ret, data);
            OnCloseBtnClicked();
        }
            
    }

    /// <summary>
    /// Clamps the bar value to the per-type cap before storing it as the amount to send.
    /// </summary>
    private void OnProgressBarValueChanged(long count)
    {
        if (count > maxCount)
            count = maxCount;
        currentCount = count;
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID,null);
    }
}

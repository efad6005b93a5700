/*
 * Shows one daily activity. On show it reads the activity's config and the player's progress, then
 * fills the name, description, image and a points label. The goto button appears only when the
 * config links to a quest HUD entry. Pressing it switches to city mode first if needed, behind a
 * cloud cover, then hands the link to LinkerHub and closes every popup and the dialog. Hiding
 * clears the complex icon.
 */
using DB;
using UI;


public class DailyActiveDetailPopup : UI.Popup {
    /// <summary>
    /// 打开这个窗口需要的参数类
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter {
        /// <summary>
        /// Activity id the popup is opened for; OnShow copies it into activy_id.
        /// </summary>
        public long activy_id;
    }

    /// <summary>
    /// 活动名字
    /// </summary>
    public UILabel title;
    /// <summary>
    /// 描述
    /// </summary>
    public UILabel desc;
    /// <summary>
    /// 活动图片
    /// </summary>
    public UITexture icon;
    /// <summary>
    /// 前往
    /// </summary>
    public UIButton gotoBt;

    /// <summary>
    /// 积分获得提示
    /// </summary>
    public UILabel completeLabel;
    public UILabel normalLabel;
    public ComplexTypeIcon complexIcon;
   
    /// <summary>
    /// Set from the parameter in OnShow; UpdateUI and Goto read it.
    /// </summary>
    private long activy_id;

    //------------------------------------------------------------------------------
    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        Parameter param = (orgParam as Parameter);
        // Without a Parameter, nothing is rebuilt and the popup keeps its previous contents.
        if (param != null) {
            activy_id = param.activy_id;
           
            UpdateUI();
            AddEventHandler();
        }
    }

    //------------------------------------------------------------------------------
    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    //------------------------------------------------------------------------------
    public void OnCloseHandler() {
        UIManager.inst.ClosePopup(ID);
    }

    //------------------------------------------------------------------------------
    private void Clear() {
        complexIcon.Clear();
    }

    //------------------------------------------------------------------------------
    private void AddEventHandler() {
      
    }

    //------------------------------------------------------------------------------
    private void RemoveEventHandler() {
        
    }

    //------------------------------------------------------------------------------
    private void UpdateUI() {
        DailyActivyInfo activyInfo = ConfigManager.inst.DB_DailyActivies.GetDailyActivyInfo(activy_id);
        // The player data is null when there is no record for this activity; the label then shows
        // 0 over MaxScore.
        DailyActivyData data = DBManager.inst.DB_DailyActives.Get(activy_id);
        title.text = activyInfo.Name;
        desc.text = activyInfo.Desc;
        BuilderFactory.Instance.HandyBuild(icon, activyInfo.ImagePath, null, true);

        float progress = 0;
        NGUITools.SetActive(completeLabel.gameObject, false);
        NGUITools.SetActive(normalLabel.gameObject, true);
        if (data != null) {
            // Points are progress divided by the target Value, times the points per target, capped
            // at MaxScore and floored. E.g. Progress 3, Value 5 and Score 10 give 6, shown as 6/20
            // with MaxScore 20. Progress 12 gives 24, which is capped to 20 and switches to the
            // complete label.
            progress = data.Progress / (float)activyInfo.Value;
            progress *= activyInfo.Score;
            // Float division means a zero Value with positive Progress gives infinity, which this
            // cap turns into MaxScore.
            if (progress >= activyInfo.MaxScore) {
                progress = activyInfo.MaxScore;
                NGUITools.SetActive(normalLabel.gameObject, false);
                NGUITools.SetActive(completeLabel.gameObject, true);
            }
            progress = UnityEngine.Mathf.Floor(progress);
        }


        // Both labels carry the same text; only which one is active differs.
        normalLabel.text = progress.ToString() + "/" + activyInfo.MaxScore.ToString();
        completeLabel.text = normalLabel.text;

        QuestLinkHUDInfo info = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(activyInfo.GotoId);
        ComplexTypeIcon.ImageType imageType = ComplexTypeIcon.ImageType.None;
        ComplexTypeIcon.SubType subType = ComplexTypeIcon.SubType.None;
        // Maps the config's image type string: building uses a game object icon, daily a texture,
        // and any other value an item texture.
        switch (activyInfo.ImageType) {
            case "building":
                imageType = ComplexTypeIcon.ImageType.GO;
                subType = ComplexTypeIcon.SubType.Building;
                break;
            case "daily":
                imageType = ComplexTypeIcon.ImageType.UITexture;
                subType = ComplexTypeIcon.SubType.Daily;
                break;
            default:
                imageType = ComplexTypeIcon.ImageType.UITexture;
                subType = ComplexTypeIcon.SubType.Items;
                break;
        }
        complexIcon.SetData(activyInfo.Image, imageType, subType);

        // The goto button appears only when GotoId resolves to a quest link entry.
        NGUITools.SetActive(gotoBt.gameObject, info != null);
    }

    //------------------------------------------------------------------------------
    public void OnGotoClickHandler() {
        // Outside city mode, the mode switch and the jump both run inside the cloud callback, so
        // the link is followed only after the city mode is set.
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.CityMode) {
            UIManager.inst.Cloud.CoverCloud(() => {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
                Goto();
            });
        }
        else {
            Goto();
        }
    }

    private void Goto() {
        // Reads the config again instead of reusing UpdateUI's lookup; without a link entry it
        // only closes the UI.
        DailyActivyInfo activyInfo = ConfigManager.inst.DB_DailyActivies.GetDailyActivyInfo(activy_id);
        QuestLinkHUDInfo info = ConfigManager.inst.DB_QuestLinkHud.GetQuestLinkHudInfo(activyInfo.GotoId);
        if (info != null) {
            LinkerHub.Instance.Distribute(info.Param);
        }
        // Closes this popup, then all remaining popups and the open dialog.
        OnCloseHandler();
        UIManager.inst.CloseAllPopup();
        UIManager.inst.CloseDlg();
    }
}

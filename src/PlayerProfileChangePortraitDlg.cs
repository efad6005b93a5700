/*
 * Portrait selection dialog: a scrolling gallery of portrait renders, with buttons to apply, buy
 * and apply, or unlock the centred portrait, and to upload or reset a custom icon. InitImage
 * builds one render per configured profile when the dialog is created. OnShow subscribes to
 * centring, drag start and a per-second tick, and OnHide removes the first two and, when the
 * oscillator is available, the tick. While dragging, Update highlights renders near the panel
 * centre. When centring finishes, Refresh fixes currentRender and SetDetails picks the action
 * buttons from unlock state and item counts.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using I2.Loc;

public class PlayerProfileChangePortraitDlg : Dialog
{

    private const string IMAGE_PRE = "Texture/Hero/player_portrait_";
    private const string GALLERY_RENDER_PATH = "Prefab/UI/Dialogs/PlayerProfile/GalleryRender";
    private const string COST_SHOPITEM_NAME = "shopitem_player_profile_change";

    //需要安排portrait在左、中、右的方法
    public GameObject galleryGrid;
    // 拖动滚动条判断和处理
    public UICenterOnChild uiCenterOnChild;
    public UIScrollView scrollView;
    public UIButton mUseBtn;
    public UIButton mGetAndUseBtn;
    public UILabel mUseBtnValue;
    public UILabel mGetAndUseBtnValue;
    public UILabel mLabelIconCd;

    public UIButton mButtonUploadIcon;
    public UIButton mButtonResetCustomIcon;

    public UIButton mButtonUnlockPortrait;
    public UITexture mTextureUnlockPortraitProps;
    public UILabel mLabelUnlockPortraitProps;

    public UILabel mLabelIconStatus;

    /// <summary>
    /// Null until a render is highlighted during a drag or centred by Refresh; the action handlers
    /// use its index as the portrait id.
    /// </summary>
    private PlayerProfilePortaitRender currentRender;
    private List<PlayerProfilePortaitRender> renders;
    /// <summary>
    /// Count of change items in the bag, refreshed by SetDetails.
    /// </summary>
    private long _itemsAvailable;

    /// <summary>
    /// Saved in OnShow so SetDetails can restore the label colour after it has been set to red.
    /// </summary>
    private Color _unlockButtonTextColor;

    void Update()
    {
        // Runs only during a drag; after release, Refresh sets the selection through
        // UICenterOnChild.
        if (scrollView.isDragging)
        {
            foreach (var render in renders)
            {
                Transform panelTrans = scrollView.panel.cachedTransform;
                Vector3[] corners = scrollView.panel.worldCorners;
                // Corners 0 and 2 are opposite corners, so their midpoint is the panel centre in
                // world space.
                Vector3 centerWorld = (corners[2] + corners[0]) *0.5f;
                //选中是以画面中央为准选择是否中心对准，不是以UICenter偏向方向为基准。
                Vector3 renderRelativePos = panelTrans.InverseTransformPoint(render.transform.position);
                Vector3 panelCenterRelativePos = panelTrans.InverseTransformPoint(centerWorld);
                // A render counts as centred if it is within 300 units of the centre along x; the
                // vertical distance is ignored.
                if (Mathf.Abs((renderRelativePos - panelCenterRelativePos).x) < 300)
                {
                    // Comparing indices stops an already-current render from being highlighted
                    // again every frame.
                    if (currentRender == null || currentRender.index != render.index)
                    {
                        render.HighLight();
                        currentRender = render;
                    }
                }
                else
                {
                    // Renders out of range are reset to normal on every drag frame.
                    render.Normal();
                }
            }
        }
    }

    public override void OnCreate(UIControler.UIParameter param)
    {
        // Renders are created once per dialog instance, in OnCreate, not on each show.
        InitImage();
    }
    public override void OnOpen(UIControler.UIParameter param)
    {
    }

    public override void OnHide(UIControler.UIParameter param)
    {
        base.OnHide(param);
        // Removes the same handlers OnShow adds, so repeated show and hide cycles do not stack
        // them.
        uiCenterOnChild.onFinished -= Refresh;
        scrollView.onDragStarted -= OnScrollViewDragStarted;
        // Checked through IsAvailable, while OnShow subscribes through Instance directly.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= SecondTick;
        }
    }

    public override void OnShow(UIControler.UIParameter param)
    {
        base.OnShow(param);

        // Captured before SetDetails can turn the label red.
        _unlockButtonTextColor = mLabelUnlockPortraitProps.color;

        //关闭可更换头像的主界面标记
        HeroProfileUtils.SetProfileNewStatus(false);

        uiCenterOnChild.onFinished += Refresh;
        scrollView.onDragStarted += OnScrollViewDragStarted;
        UpdateUI();
        // Fires once per second, so the upload cooldown counts down while the dialog is open.
        Oscillator.Instance.secondEvent += SecondTick;
    }

    protected void SecondTick(int delta)
    {
        UpdateUploadIconCd();
    }
    
    protected void UpdateUploadIconCd()
    {
        // Example: IconCd 1000 and server time 940 leave 60, so the countdown shows and upload is
        // disabled; at 0 or below the label hides.
        var leftCd = PlayerData.inst.userData.IconCd - NetServerTime.inst.ServerTimestamp;
        if (leftCd > 0L)
        {
            mLabelIconCd.gameObject.SetActive(true);
            mLabelIconCd.text = Utils.FormatTime((int)leftCd, false, false, true);
            mButtonUploadIcon.isEnabled = false;
        }
        else
        {
            mLabelIconCd.gameObject.SetActive(false);
            mButtonUploadIcon.isEnabled = true;
        }

        // Reset is offered only when a custom icon string is set.
        mButtonResetCustomIcon.gameObject.SetActive(!string.IsNullOrEmpty(PlayerData.inst.userData.Icon));
        var status = PlayerData.inst.userData.IconStatus;
        // Status 0 hides the label; the other known values map to in-process, passed or rejected
        // text, and any unknown value shows an empty label.
        if (status == 0)
        {
            mLabelIconStatus.gameObject.SetActive(false);
        }
        else
        {
            mLabelIconStatus.gameObject.SetActive(true);
            switch ((int)status)
            {
                case (int)CustomIconProcess.PROCESS:
                    mLabelIconStatus.text = ScriptLocalization.Get("avatar_upload_check_process", true);
                    break;
                case (int)CustomIconProcess.VERIFIED:
                    mLabelIconStatus.text = ScriptLocalization.Get("avatar_upload_check_pass", true);
                    break;
                case (int)CustomIconProcess.ILLEGAL:
                    mLabelIconStatus.text = ScriptLocalization.Get("avatar_upload_check_not_pass", true);
                    break;
                default:
                    mLabelIconStatus.text = string.Empty;
                    break;
            }
        }
    }

    private void ResetPosition()
    {
        if (galleryGrid)
        {
            var uiGrid = galleryGrid.GetComponent<UIGrid>();
            if (uiGrid)
            {
                // Lays out the newly added children; the scroll view is then reset to its start.
                uiGrid.repositionNow = true;
                uiGrid.Reposition();
            }
        }

        if (scrollView)
        {
            scrollView.ResetPosition();
        }
    }

    public void OnBackBtnClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnChangePortraitClick()
    {
    }

    private void OnScrollViewDragStarted()
    {
        // The actions are disabled as soon as a drag begins and come back only when Refresh runs
        // SetDetails after centring.
        mUseBtn.isEnabled = mGetAndUseBtn.isEnabled = false;
    }

    private void InitImage()
    {
        // A null list leaves the gallery empty and renders unset.
        var datas = ConfigManager.inst.DB_HeroProfile.GetHeroProfileInfoList();
        if (datas != null)
        {
            renders = new List<PlayerProfilePortaitRender>(datas.Count);

            // The prefab is loaded once and instantiated for each profile.
            GameObject renderResource = AssetManager.Instance.HandyLoad(GALLERY_RENDER_PATH, null) as GameObject;
            for (int i = 0; i < datas.Count; i++)
            {
                GameObject renderObj = NGUITools.AddChild(galleryGrid, renderResource);
                // The object is named after its image index, and the render's index holds the same
                // value, which serves everywhere as the portrait id.
                renderObj.name = datas[i].imageIndex.ToString();
                PlayerProfilePortaitRender render = renderObj.GetComponent<PlayerProfilePortaitRender>();
                render.index = datas[i].imageIndex;
                render.Init();

                renders.Add(render);
            }

            ResetPosition();
        }
    }

    private void UpdateUI()
    {
        SetDetails();
        UpdateUploadIconCd();
    }

    public void SetDetails()
    {
        // All three action buttons start hidden; each branch below shows only its own buttons.
        NGUITools.SetActive(mUseBtn.gameObject, false);
        NGUITools.SetActive(mGetAndUseBtn.gameObject, false);
        NGUITools.SetActive(mButtonUnlockPortrait.gameObject, false);

        // -1 is passed when nothing is selected; what IsUnlockedHeroPortrait returns for it
        // decides the branch.
        if (HeroProfileUtils.IsUnlockedHeroPortrait(currentRender != null ? currentRender.index : -1))
        {
            mUseBtn.isEnabled = mGetAndUseBtn.isEnabled = false;
            _itemsAvailable = ItemBag.Instance.GetItemCountByShopID(COST_SHOPITEM_NAME);
            int cost = ItemBag.Instance.GetShopItemPrice(COST_SHOPITEM_NAME);

            // With at least one change item, the use button shows a cost of "1"; otherwise the buy
            // button shows the gold price with thousands separators.
            if (_itemsAvailable > 0)
            {
                mUseBtn.gameObject.SetActive(true);
                mGetAndUseBtn.gameObject.SetActive(false);
                mUseBtnValue.text = "1";
                mUseBtn.isEnabled = true;
            }
            else
            {
                mUseBtn.gameObject.SetActive(false);
                mGetAndUseBtn.gameObject.SetActive(true);
                mGetAndUseBtnValue.text = Utils.FormatThousands(cost.ToString());
                mGetAndUseBtn.isEnabled = true;
            }

            // The shown button stays disabled when nothing is selected or the selection is already
            // the player's portrait.
            if (null == currentRender || (PlayerData.inst.userData.portrait == currentRender.index))
            {
                mUseBtn.isEnabled = mGetAndUseBtn.isEnabled = false;
            }
        }
        else
        {
            NGUITools.SetActive(mButtonUnlockPortrait.gameObject, true);
            // A locked portrait's unlock cost is costValue of item costId; the number turns red
            // when the bag holds fewer, e.g. a cost of 5 with 3 held.
            HeroProfileInfo hpInfo = ConfigManager.inst.DB_HeroProfile.GetByImageIndex(currentRender != null ? currentRender.index : -1);
            if (hpInfo != null)
            {
                mLabelUnlockPortraitProps.text = hpInfo.costValue.ToString();
                if (ItemBag.Instance.GetItemCount(hpInfo.costId) >= hpInfo.costValue)
                {
                    mLabelUnlockPortraitProps.color = _unlockButtonTextColor;
                }
                else
                {
                    mLabelUnlockPortraitProps.color = Color.red;
                }

                ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(hpInfo.costId);
                if (item != null)
                {
                    BuilderFactory.Instance.HandyBuild(mTextureUnlockPortraitProps, item.ImagePath, null, true, true); 
                }
            }
        }
    }

    /// <summary>
    /// Runs when centring finishes and after a successful unlock; does nothing if nothing is
    /// centred.
    /// </summary>
    private void Refresh()
    {
        if (uiCenterOnChild.centeredObject != null)
        {
            PlayerProfilePortaitRender focusRender = uiCenterOnChild.centeredObject.GetComponent<PlayerProfilePortaitRender>();
            // The centred child is expected to carry a PlayerProfilePortaitRender component.
            focusRender.HighLight();
            currentRender = focusRender;
            foreach (var render in renders)
            {
                if (render.index != focusRender.index)
                {
                    render.Normal();
                }
            }

            UpdateUI();
        }
    }

    public void OnUseBtnPressed()
    {
        // Uses one change item with the city id and the selected portrait index, then returns to
        // the previous dialog whatever the result.
        long item_id = ConfigManager.inst.DB_Shop.GetShopData(COST_SHOPITEM_NAME).Item_InternalId;

        var param = Utils.Hash("city_id", CityManager.inst.GetCityID(), "portrait", currentRender.index);
        ItemBag.Instance.UseItem(item_id, 1, param, (bool result, object orgData) =>
        {
            OnBackBtnClick();
        });
    }

    public void OnGetAndUseBtnPressed()
    {
        // A gold confirmation popup opens first; only its confirm button buys the item and applies
        // the portrait.
        GoldConsumePopup.Parameter parameter = new GoldConsumePopup.Parameter();
        parameter.goldNum = ItemBag.Instance.GetShopItemPrice(COST_SHOPITEM_NAME);
        parameter.description = Utils.XLAT("player_profile_portrait_change_confirm");
        parameter.confirmButtonClickEvent = delegate
        {
            // currentRender is read when confirm is pressed, not when the popup opens.
            var param = Utils.Hash("city_id", CityManager.inst.GetCityID(), "portrait", currentRender.index);
            ItemBag.Instance.BuyAndUseShopItem(COST_SHOPITEM_NAME, param, delegate(bool ret, object data)
            {
                OnBackBtnClick();
            }, 1);
        };
        UIManager.inst.OpenPopup("GoldConsumePopup", parameter);
    }

    public void OnUnlockPortraitBtnPressed()
    {
        if (currentRender != null)
        {
            HeroProfileInfo profile = ConfigManager.inst.DB_HeroProfile.GetByImageIndex(currentRender.index);
            if (profile != null)
            {
                long hasItems = ItemBag.Instance.GetItemCount(profile.costId);
                // Enough items opens a confirmation that calls UnlockHeroPortrait; too few opens a
                // popup describing the cost item and the amount needed.
                if (hasItems >= profile.costValue)
                {
                    string okTitle = Utils.XLAT("id_uppercase_okay");
                    string title = Utils.XLAT("player_profile_uppercase_unlock_portraits");
                    string description = Utils.XLAT("player_profile_unlock_portraits_confirm_description");
                    CommonConfirmPopup.Parameter showUnlockConfirmParameter = new CommonConfirmPopup.Parameter()
                    {
                        title = title,
                        content = description,
                        confirmButtonText = okTitle,
                        onOkayCallback = UnlockHeroPortrait
                    };
                    UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", showUnlockConfirmParameter);
                }
                else
                {
                    //道具不够的情况下弹框提示获得道具
                    ItemStaticInfo itemStatic = ConfigManager.inst.DB_Items.GetItem(profile.costId);
                    if (itemStatic != null)
                    {
                        UseItemCannotGoldPopup.Parameter usePara = new UseItemCannotGoldPopup.Parameter();
                        usePara.itemStaticInfo = itemStatic;
                        usePara.btnText = Utils.XLAT("id_uppercase_get_more");
                        usePara.needvalue = profile.costValue;
                        usePara.contentText = itemStatic.LocDescription;
                        usePara.titleText = itemStatic.LocName;
                        UIManager.inst.OpenPopup("UseItemCannotGoldPopup", usePara);
                    }

                }
            }
        }
    }

    public void OnUploadCustomIconClicked()
    {
        UIManager.inst.OpenPopup("UpLoadCustomIconPopup", null);
    }

    public void OnResetCustomIconClicked()
    {
        string title = ScriptLocalization.Get("player_profile_avatar_use_default_confirm_title", true);
        string description = ScriptLocalization.Get("player_profile_avatar_use_default_confirm_description", true);

        MessageBoxWith2Buttons.Parameter para = new MessageBoxWith2Buttons.Parameter();
        para.title = title;
        para.content = description;
        para.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        para.no = ScriptLocalization.Get("id_uppercase_no", true);
        para.yesCallback = OnConfirmResetCustomIcon;
        para.noCallback = null;

        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", para);
    }

    protected void OnConfirmResetCustomIcon()
    {
        RequestManager.inst.SendRequest("Player:resetIcon", null, OnResetCustomIconResult, true);
    }

    /// <summary>
    /// On success only the reset button is hidden; the other icon widgets update on the next second
    /// tick.
    /// </summary>
    protected void OnResetCustomIconResult(bool result, object data)
    {
        if (result)
        {
            mButtonResetCustomIcon.gameObject.SetActive(false);
        }
    }

    protected void UnlockHeroPortrait()
    {
        if (currentRender != null) 
        {
            // Refresh after a success reads the centred render again, so the buttons switch from
            // unlock to use.
            HeroProfileUtils.UnlockHeroProfile(currentRender.index, (ret, data) =>
            {
                if (ret)
                {
                    Refresh();
                }

            });
        }
    }
}

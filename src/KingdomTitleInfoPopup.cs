/*
 * Shows a popup describing one kingdom title: its name, its holder or vacancy, icon, background,
 * cooldown and a scrolling list of benefit rows. OnShow copies the Parameter into private fields,
 * prepares the row pool, subscribes to the per-second tick and draws everything through UpdateUI.
 * OnHide returns the rows to the pool and unsubscribes. The tick only re-runs
 * ShowWonderTitleDetail, so the benefit list is built once per showing while the cooldown label
 * refreshes each second. Each of the three button handlers ends by closing the popup, and the
 * nominate button runs a callback supplied by whoever opened it.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;

public class KingdomTitleInfoPopup : Popup
{
    public UILabel title;
    public UILabel titleGrantedUser;
    public UILabel titleCoolDownTime;
    public UILabel panelTitle;
    public UITexture titleTexture;
    public UITexture titleBkgTexture;
    public UIButton viewUserInfoButton;
    public UIButton mail2UserButton;
    public UIButton appointTitleButton;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    private long _kingdomId;
    private WonderTitleInfo _wonderTitleInfo;
    /// <summary>
    /// -1 means there is no candidate. The appoint button is shown only when this is above zero and
    /// the title is vacant.
    /// </summary>
    private long _nominateUserId = -1;
    private System.Action _nominateButtonPressed;
    private bool _showKingBenefit;

    /// <summary>
    /// Rows are keyed by creation order 0, 1, 2 and so on. The dictionary must be emptied before a
    /// rebuild, because Add throws on a repeated key.
    /// </summary>
    private Dictionary<int, KingdomTitleBenefitSlotRenderer> itemDict = new Dictionary<int, KingdomTitleBenefitSlotRenderer>();
    private GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // If orgParam is not a Parameter, the fields keep whatever the previous showing left in
        // them.
        Parameter tmpParamObj = orgParam as Parameter;
        if (tmpParamObj != null)
        {
            _kingdomId = tmpParamObj.kingdomId;
            _wonderTitleInfo = tmpParamObj.wonderTitleInfo;
            _nominateUserId = tmpParamObj.nominateUserId;
            _nominateButtonPressed = tmpParamObj.nominateButtonPressed;
            _showKingBenefit = tmpParamObj.showKingBenefit;
            viewUserInfoButton.isEnabled = tmpParamObj.needViewInfo;
        }

        itemPool.Initialize(itemPrefab, itemRoot);
        // This subscribes once per OnShow, and RemoveEventHandler in OnHide is the matching
        // unsubscribe.
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
        RemoveEventHandler();
    }

    public class Parameter : Popup.PopupParameter
    {
        public long kingdomId = 0;
        public bool showKingBenefit = false;
        public WonderTitleInfo wonderTitleInfo = null;
        public System.Action nominateButtonPressed;
        public bool needViewInfo = true;
        public long nominateUserId = -1;
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnMail2Player()
    {
        // When there is no holder this returns without closing, so the popup stays open.
        if (_wonderTitleInfo == null || _wonderTitleInfo != null && _wonderTitleInfo.NominatedUser == null)
        {
            return;
        }

        UserData userData = DBManager.inst.DB_User.Get(_wonderTitleInfo.NominatedUser.UserId);
        // The recipient name comes from the locally stored user record first and falls back to the
        // name carried by the title. If neither exists, no mail dialog opens, but the popup still
        // closes below.
        if (userData != null || !string.IsNullOrEmpty(_wonderTitleInfo.NominatedUser.UserName))
        {
            List<string> recipents = new List<string>();
            recipents.Add(userData != null ? userData.userName : _wonderTitleInfo.NominatedUser.UserName);
            UIManager.inst.OpenDlg("Mail/MailComposeDlg",
                new MailComposeDlg.Parameter()
                {
                    recipents = recipents
                }, true, true, true);
        }
        OnCloseBtnPressed();
    }

    public void OnPlayerProfile()
    {
        // The profile opens only for a positive holder id, and the popup closes either way.
        if (_wonderTitleInfo != null && _wonderTitleInfo.NominatedUser.UserId > 0)
        {
            UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
                          new PlayerProfileDlgDetail.Parameter
                          {
                              uid = _wonderTitleInfo.NominatedUser.UserId
                          }, true, true, true);
        }
        OnCloseBtnPressed();
    }

    public void OnNominatePressed()
    {
        // The callback comes from the opener's Parameter and may be null when the popup was opened
        // only to show details.
        if (_nominateButtonPressed != null)
        {
            _nominateButtonPressed();
        }
        OnCloseBtnPressed();
    }

    #region private
    private void UpdateUI()
    {
        // Clearing first makes itemDict keys start again at 0 on every rebuild.
        ClearData();
        ShowWonderTitleDetail();
        ShowTitleBenefitDetail();
    }

    private void ShowWonderTitleDetail()
    {
        if (_wonderTitleInfo == null)
        {
            return;
        }

        string t = _wonderTitleInfo.Name;
        panelTitle.text = t;
        title.text = t;
        WonderData wData = DBManager.inst.DB_Wonder.Get(_kingdomId);

        if (_wonderTitleInfo.IsNominated)
        {
            titleGrantedUser.text = _wonderTitleInfo.NominatedUser.UserName;
            string portrait = _wonderTitleInfo.NominatedUser.Portrait;
            string portraitTexture = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait;
            // && binds tighter than ||, so the icon is requested only when there is no texture
            // yet, or when its name matches neither the portrait asset nor the holder's custom
            // image. For portrait "3", a texture named "player_portrait_icon_3" is kept. This
            // matters because the per-second tick calls this method again.
            if (titleTexture.mainTexture == null || titleTexture.mainTexture != null
                && (titleTexture.mainTexture.name != "player_portrait_icon_" + portrait
                 && titleTexture.mainTexture.name != _wonderTitleInfo.NominatedUser.UserImage))
            {
                CustomIconLoader.Instance.requestCustomIcon(titleTexture, portraitTexture, _wonderTitleInfo.NominatedUser.UserImage, needCache: false);
                LordTitlePayload.Instance.ApplyUserAvator(titleTexture, _wonderTitleInfo.NominatedUser.LordTitleId);
            }

            NGUITools.SetActive(viewUserInfoButton.gameObject, true);
            NGUITools.SetActive(mail2UserButton.gameObject, true);
            NGUITools.SetActive(appointTitleButton.gameObject, false);
        }
        else
        {
            titleGrantedUser.text = Utils.XLAT("throne_title_vacant");
            if (titleTexture.mainTexture == null || titleTexture.mainTexture != null
                && titleTexture.mainTexture.name != _wonderTitleInfo.icon)
            {
                BuilderFactory.Instance.HandyBuild(titleTexture, "Texture/Kingdom/" + _wonderTitleInfo.icon, null, isAssetBundle: true);
            }

            NGUITools.SetActive(viewUserInfoButton.gameObject, false);
            NGUITools.SetActive(mail2UserButton.gameObject, false);
            NGUITools.SetActive(appointTitleButton.gameObject, _nominateUserId > 0);
        }

        // The cooldown is shown only to the player who is king of this kingdom's wonder, and only
        // while the remaining time is zero or more.
        if (wData != null && wData.KING_UID == PlayerData.inst.uid && _wonderTitleInfo.TitleCoolDownLeftTime >= 0)
        {
            titleCoolDownTime.text = Utils.FormatTime(_wonderTitleInfo.TitleCoolDownLeftTime, true, false, true);
            NGUITools.SetActive(titleCoolDownTime.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(titleCoolDownTime.gameObject, false);
        }

        // A titleType of zero or below gets the official background and any positive type gets the
        // other one. The name check keeps the texture from being rebuilt on every tick.
        if (_wonderTitleInfo.titleType <= 0)
        {
            if (titleBkgTexture.mainTexture == null || titleBkgTexture.mainTexture != null
                && titleBkgTexture.mainTexture.name != "kingdom_title_base_official")
            {
                BuilderFactory.Instance.HandyBuild(titleBkgTexture, "Texture/Kingdom/kingdom_title_base_official", null, isAssetBundle: true);
            }
        }
        else
        {
            if (titleBkgTexture.mainTexture == null || titleBkgTexture.mainTexture != null
                && titleBkgTexture.mainTexture.name != "kingdom_title_base_slave")
            {
                BuilderFactory.Instance.HandyBuild(titleBkgTexture, "Texture/Kingdom/kingdom_title_base_slave", null, isAssetBundle: true);
            }
        }
    }

    private void ShowTitleBenefitDetail()
    {
        Dictionary<string, float> benefitInfo = null;
        // King mode reads the benefits of the artifact config entry with key "1" instead of the
        // title's own benefits, and it takes precedence whenever it is set.
        if (_showKingBenefit)
        {
            ArtifactInfo info = ConfigManager.inst.DB_Artifact.Get("1");
            if (info != null)
            {
                benefitInfo = info.benefits.benefits;
            }
        }
        else if (_wonderTitleInfo != null)
        {
            benefitInfo = _wonderTitleInfo.benefits.benefits;
        }

        if (benefitInfo != null)
        {
            int index = 0;
            // One row is created per benefit key, in the dictionary's enumeration order.
            foreach (var key in benefitInfo.Keys)
            {
                KingdomTitleBenefitSlotRenderer tmpItem = CreateItemRenderer(_wonderTitleInfo.titleType, key, benefitInfo[key]);
                itemDict.Add(index, tmpItem);
                index++;
            }
        }
        Reposition();
    }

    private void ClearData()
    {
        // Each row is hidden and handed back to the pool before the dictionary and the pool are
        // cleared.
        var itor = itemDict.GetEnumerator();
        while (itor.MoveNext())
        {
            GameObject tmpObj = itor.Current.Value.gameObject;
            tmpObj.SetActive(false);
            itemPool.Release(tmpObj);
        }

        itemDict.Clear();
        itemPool.Clear();
    }

    private void Reposition()
    {
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
        // Switching the scroll view's object off and on after the reset makes Unity run its
        // disable and enable handling on those components again.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private KingdomTitleBenefitSlotRenderer CreateItemRenderer(int titleType, string benefitKey, float benefitValue)
    {
        // Rows are created under the grid so that Reposition lays them out.
        GameObject soldierObj = itemPool.AddChild(grid.gameObject);
        soldierObj.SetActive(true);
        KingdomTitleBenefitSlotRenderer render = soldierObj.GetComponent<KingdomTitleBenefitSlotRenderer>();
        render.SetData(titleType, benefitKey, benefitValue);
        return render;
    }

    /// <summary>
    /// This runs every second while the popup is shown. Only the title detail is redrawn, which
    /// updates the cooldown text.
    /// </summary>
    private void OnSecondEventHandler(int time)
    {
        ShowWonderTitleDetail();
    }
    #endregion

    #region Listeners
    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEventHandler;
    }

    private void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEventHandler;
        }
    }
    #endregion
}

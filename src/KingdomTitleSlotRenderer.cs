/*
 * Draws one kingdom title in a list and turns a press into the right action for the viewer.
 * SetData stores the title, kingdom and candidate, subscribes to the per-second tick and to title
 * data updates, then draws the title and its cooldown. OnTitlePressed either opens
 * KingdomTitleInfoPopup, appoints at once, or asks the player to confirm a cancellation. Every
 * appointment goes to the server through AppointKingdomTitle, and a successful reply is written
 * into the title config store. When that store raises its update event, the renderer reloads its
 * title by id and redraws.
 */
using System.Collections;
using UnityEngine;
using UI;
using DB;

public class KingdomTitleSlotRenderer : MonoBehaviour
{
    public UILabel title;
    public UILabel titleGrantedUser;
    public UILabel titleCoolDownTime;
    public UITexture titleTexture;
    public UITexture titleBkgTexture;
    public UISprite plusSprite;

    private long kingdomId;
    /// <summary>
    /// This is the candidate user to appoint. Zero or below means the slot only shows details.
    /// </summary>
    private long nominateUserId;
    private WonderTitleInfo wonderTitleInfo;

    #region Public
    /// <summary>
    /// Each call adds both subscriptions, so ClearData has to run before the next SetData, or
    /// before the renderer is discarded, to remove them.
    /// </summary>
    public void SetData(WonderTitleInfo wonderTitleInfo, long kingdomId, long nominateUserId)
    {
        this.kingdomId = kingdomId;
        this.nominateUserId = nominateUserId;
        this.wonderTitleInfo = wonderTitleInfo;
        Initialize();
        AddEventHandler();
        UpdateUI();
        UpdateCooldownTime();
    }

    public void ClearData()
    {
        RemoveEventHandler();
    }

    public void OnTitlePressed()
    {

        // Without a positive candidate, or when the kingdom is not the player's own world, a press
        // only shows details.
        if (nominateUserId <= 0 || kingdomId != PlayerData.inst.userData.world_id)
        {
            ShowTitleDetail();
            return;
        }

        // A vacant title whose cooldown is above zero is appointed directly, without the popup.
        if (!wonderTitleInfo.IsNominated && wonderTitleInfo.TitleCoolDownLeftTime > 0)
        {
            AppointKingdomTitle(wonderTitleInfo.id, nominateUserId);
            return;
        }

        // Any other vacant title opens the popup, and its appoint button sends the same request.
        if (!wonderTitleInfo.IsNominated)
        {
            ShowTitleAppoint();
            return;
        }

        // Only a held title reaches this point, so the cancel texts are the ones shown.
        string title = Utils.XLAT(wonderTitleInfo.IsNominated ? "throne_title_cancel_confirm_title" : "throne_title_appoint_confirm_title");
        string description = Utils.XLAT(wonderTitleInfo.IsNominated ? "throne_title_cancel_confirm_description" : "throne_title_appoint_confirm_description");
        string confirm = Utils.XLAT("id_uppercase_confirm");
        string cancel = Utils.XLAT("id_uppercase_cancel");
        UIManager.inst.ShowConfirmationBox(title, description, confirm, cancel, ChooseConfirmationBox.ButtonState.YesNo,
            delegate ()
            {
                // The target is read when the player confirms. 0 removes the current holder;
                // otherwise the candidate is appointed.
                AppointKingdomTitle(wonderTitleInfo.id, wonderTitleInfo.IsNominated ? 0 : nominateUserId);
            }, null, null);
    }

    private void ShowTitleAppoint()
    {
        // The nominate callback sends the request from this renderer, not from the popup.
        UIManager.inst.OpenPopup("Wonder/KingdomTitleInfoPopup", 
            new KingdomTitleInfoPopup.Parameter() {kingdomId = kingdomId, wonderTitleInfo = wonderTitleInfo, nominateUserId = nominateUserId,
            nominateButtonPressed = delegate ()
            {
                AppointKingdomTitle(wonderTitleInfo.id, nominateUserId);
            }});
    }
    #endregion

    #region private
    private void UpdateUI()
    {
        if (wonderTitleInfo == null)
        {
            return;
        }
        title.text = wonderTitleInfo.Name;
        WonderData wData = DBManager.inst.DB_Wonder.Get(kingdomId);
        if (wonderTitleInfo.IsNominated)
        {
            titleGrantedUser.text = wonderTitleInfo.NominatedUser.UserName;
            string portrait = wonderTitleInfo.NominatedUser.Portrait;
            string portraitTexture = "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait;

            // The rule is the same as in the popup: the icon reloads only when no texture exists
            // or its name matches neither the portrait asset nor the custom image.
            if (titleTexture.mainTexture == null || titleTexture.mainTexture != null
                && titleTexture.mainTexture.name != "player_portrait_icon_" + portrait
                 && titleTexture.mainTexture.name != wonderTitleInfo.NominatedUser.UserImage)
            {
                CustomIconLoader.Instance.requestCustomIcon(titleTexture, portraitTexture, wonderTitleInfo.NominatedUser.UserImage, needCache: false);
                LordTitlePayload.Instance.ApplyUserAvator(titleTexture, wonderTitleInfo.NominatedUser.LordTitleId);
            }
        }
        else
        {
            titleGrantedUser.text = Utils.XLAT("throne_title_vacant");
            if (titleTexture.mainTexture == null || titleTexture.mainTexture != null
                && titleTexture.mainTexture.name != wonderTitleInfo.icon)
            {
                BuilderFactory.Instance.HandyBuild(titleTexture, "Texture/Kingdom/" + wonderTitleInfo.icon, null, isAssetBundle: true);
            }

            // Vacant slots pass lord title id 0 instead of a holder's id.
            LordTitlePayload.Instance.ApplyUserAvator(titleTexture, 0);
        }

        // The plus marker appears only for the player who is king, and only when there is a
        // candidate and the title is vacant.
        if (wData != null && wData.KING_UID == PlayerData.inst.uid)
        {
            NGUITools.SetActive(plusSprite.gameObject, nominateUserId > 0 && !wonderTitleInfo.IsNominated );
        } else
        {
            NGUITools.SetActive(plusSprite.gameObject, false);
        }

        if (wonderTitleInfo.titleType <= 0)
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

    private void Initialize()
    {
        NGUITools.SetActive(plusSprite.gameObject, false);
    }

    private void UpdateCooldownTime()
    {
        WonderData wData = DBManager.inst.DB_Wonder.Get(kingdomId);
        // The label stays hidden unless the viewer is king and the remaining cooldown is zero or
        // more.
        if (wData != null && wData.KING_UID == PlayerData.inst.uid && wonderTitleInfo.TitleCoolDownLeftTime >= 0)
        {
            titleCoolDownTime.text = Utils.FormatTime(wonderTitleInfo.TitleCoolDownLeftTime, true, false, true);
            NGUITools.SetActive(titleCoolDownTime.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(titleCoolDownTime.gameObject, false);
        }
    }

    /// <summary>
    /// Only the cooldown text refreshes each second. The rest of the slot redraws on data updates.
    /// </summary>
    private void OnSecondEventHandler(int time)
    {
        UpdateCooldownTime();
    }
    #endregion

    #region Listeners
    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEventHandler;
        ConfigManager.inst.DB_WonderTitle.onWonderTitleDataUpdated += OnWonderTitleDataUpdated;
    }

    private void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEventHandler;
        }

        ConfigManager.inst.DB_WonderTitle.onWonderTitleDataUpdated -= OnWonderTitleDataUpdated;
    }
    #endregion

    #region event
    private void ShowTitleDetail()
    {
        UIManager.inst.OpenPopup("Wonder/KingdomTitleInfoPopup",
            new KingdomTitleInfoPopup.Parameter() { kingdomId = kingdomId, wonderTitleInfo = wonderTitleInfo });
    }

    
    #endregion

    #region Request
    private void AppointKingdomTitle(string titleId, long targetUid)
    {
        Hashtable postData = new Hashtable();
        postData.Add("title_id", titleId);
        postData.Add("target_uid", targetUid);

        // Sends title_id and target_uid. On success, a non-empty Hashtable reply is merged into
        // DB_WonderTitle with the flag false. A failed request changes nothing locally.
        MessageHub.inst.GetPortByAction("wonder:appointTitle").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret && data != null)
            {
                Hashtable result = data as Hashtable;
                if (result != null && result.Count > 0)
                {
                    ConfigManager.inst.DB_WonderTitle.UpdateWonderTitleData(result, false);
                }
            }
        }, true);
    }
    #endregion

    private void OnWonderTitleDataUpdated()
    {
        if (wonderTitleInfo == null)
        {
            return;
        }

        // Replaces the held object with the store's current entry for the same id, so later
        // presses read fresh nomination and cooldown data.
        wonderTitleInfo = ConfigManager.inst.DB_WonderTitle.Get(wonderTitleInfo.id);
        UpdateUI();
        UpdateCooldownTime();
    }
}

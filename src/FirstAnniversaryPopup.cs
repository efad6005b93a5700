/*
 * Popup that hosts the anniversary login calendar. OnShow sends an open event to analytics, sets
 * the shared anniversary group in Init, and then refreshes every FirstAnniversaryItemSlot under
 * _itemRoot. Each card's press opens the reward popup, and a successful claim calls UpdateUI again
 * so every card redraws. Init, UpdateStaticUI and UpdateNPC are virtual, so a subclass can switch
 * the group or change the static art and the portrait.
 */
using UnityEngine;
using UI;

public class FirstAnniversaryPopup : Popup
{
    [SerializeField]
    protected GameObject _itemRoot;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        PushOpenSignUpBI();
        // Init must come before UpdateUI, because the slots read AnniversaryGroupType while they
        // refresh.
        Init();
        UpdateUI();
    }

    void PushOpenSignUpBI()
    {
        // The event payload carries the server timestamp under a fixed key in d_c1. The other
        // steps stay unset.
        var bi_step = new BIStep();
        bi_step.value = NetServerTime.inst.ServerTimestamp.ToString();
        bi_step.key = "open_ann_2_signup";
        BIDataFormat dataFormat = new BIDataFormat();
        dataFormat.d_c1 = bi_step;
        string data = Utils.Object2Json(dataFormat);
        NetWorkDetector.Instance.PushBI("anniversary_2_sign_up", data);
    }

    #region Popup_basic

    public void OnCloseBtnPressed()
    {

        // The flag on the announcement controller is set before the popup closes.
        AnnouncementPopupController.Instance.isFirstAnnPopupClosed = true;
        UIManager.inst.ClosePopup(ID);
    }

    #endregion

    #region UPDATE LOGIC
    void UpdateUI()
    {
        var cards = _itemRoot.GetComponentsInChildren<FirstAnniversaryItemSlot>();
        if (cards != null)
        {
            for (int i = 0; i < cards.Length; i++)
            {
                // The handler is removed before it is added, so the UpdateUI that runs after every
                // claim does not attach it twice.
                cards[i].OnCardPressed -= OnDailyCardPressed;
                cards[i].OnCardPressed += OnDailyCardPressed;
                cards[i].UpdateUI();
            }
        }

        UpdateStaticUI();

        UpdateNPC();
    }

    public virtual void UpdateNPC()
    {
        // If the "Content/people" node or its texture is missing, the portrait is left as it was.
        Transform npcNode = transform.Find("Content/people");
        if (npcNode)
        {
            UITexture npcImg = npcNode.GetComponent<UITexture>();
            if (npcImg)
            {
                Utils.SetPortrait(npcImg, "Texture/Hero/player_portrait_9");
            }
        }
    }

    public virtual void Init()
    {
        SuperLoginPayload.Instance.AnniversaryGroupType = SuperLoginBaseData.SuperLoginGroup.FIRST_ANNIVERSARY;
    }

    public virtual void UpdateStaticUI()
    {

    }

    #endregion

    void OnDailyCardPressed(SuperLoginMainInfo mainInfo)
    {
        if (mainInfo == null)
        {
            return;
        }
        UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryRewardPopup",
            new FirstAnniversaryRewardPopup.Parameter()
            {
                mainInfo = mainInfo,
                onGiftReceived = OnGiftClaimed
            });
    }

    /// <summary>
    /// The claimed day is not used. Every card is refreshed instead.
    /// </summary>
    private void OnGiftClaimed(int day)
    {
        UpdateUI();
    }

    #region BI

    public class BIStep
    {
        public string value;
        public string key = string.Empty;
    }
    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }

    #endregion

}

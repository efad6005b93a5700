/*
 * Christmas login calendar popup. ShowChristmasEveContent loads the frame and Father Christmas
 * art, refreshes every ChristmasEveItemSlotRenderer under itemRoot, and sends card presses to the
 * gift popup. Once the day-25 gift is claimed, the calendar is hidden and the Father Christmas
 * panel is shown in its place. Every successful claim rebuilds the content, and claiming day 25
 * also plays the fade-in.
 */
using SimpleJson;
using UnityEngine;
using UI;

public class SuperLoginChristmasEvePopup : Popup
{
    public UITexture christmasEveFrame;
    public UITexture fatherChristmas;
    public Animation fatherChristmasAnim;
    public GameObject itemRoot;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        ShowChristmasEveContent();
    }

    void OnDailyCardPressed(SuperLoginMainInfo mainInfo)
    {
        if (mainInfo == null)
        {
            return;
        }
        UIManager.inst.OpenPopup("SuperLogin/SuperLoginChristmasEveGiftPopup",
            new SuperLoginChristmasEveGiftPopup.Parameter()
            {
                mainInfo = mainInfo,
                onGiftReceived = OnGiftClaimed
            });
    }

    private void OnGiftClaimed(int day)
    {
        ShowChristmasEveContent();
        // The claim state is checked again after the refresh, so the fade-in plays only when day
        // 25 is really marked HAS_GOT.
        if (day == 25 && Is25thDayGiftReceived())
        {
            fatherChristmasAnim.Play("FatherChristmasFadeIn");
        }
    }

    private void ShowChristmasEveContent()
    {
        BuilderFactory.Instance.HandyBuild(christmasEveFrame, "Texture/SuperLogin/Advent/advent_dialog_decorative_image", null, false);
        BuilderFactory.Instance.HandyBuild(fatherChristmas, "Texture/SuperLogin/Advent/advent_father_christmas_image", null);

        var cards = itemRoot.GetComponentsInChildren<ChristmasEveItemSlotRenderer>();
        if (cards != null)
        {
            for (int i = 0; i < cards.Length; i++)
            {
                // The handler is removed before it is added, because this method runs again after
                // every claim.
                cards[i].onDailyCardPressed -= OnDailyCardPressed;
                cards[i].onDailyCardPressed += OnDailyCardPressed;
                cards[i].UpdateUI();
            }
        }

        // The calendar and the Father Christmas panel always have opposite visibility. For
        // example, once day 25 is HAS_GOT, the calendar hides and the panel shows.
        NGUITools.SetActive(itemRoot, !Is25thDayGiftReceived());
        NGUITools.SetActive(fatherChristmas.transform.parent.gameObject, Is25thDayGiftReceived());
    }

    /// <summary>
    /// Returns false when the group or its day-25 entry is missing.
    /// </summary>
    private bool Is25thDayGiftReceived()
    {
        var info = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup("super_log_in_christmas");
        if (info != null)
        {
            var mainInfo = info.Find(x => x.day == 25);
            if (mainInfo != null)
            {
                return mainInfo.RewardState == SuperLoginPayload.DailyRewardState.HAS_GOT;
            }
        }
        return false;
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}

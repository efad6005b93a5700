/*
 * Displays one alliance member row: a capped rank label, the name and the score, tinted grey or
 * bright according to reward and member state. Callers feed data through either FeedData overload;
 * the two-argument form stores its flag first and then delegates, so the flag persists for later
 * single-argument calls. The Select setter toggles the highlight object, and a click passes the
 * render itself to OnClickedHandler when one is attached.
 */
using System;
using UnityEngine;

public class AllianceMemberItemRender : MonoBehaviour
{
    public UISprite bg;
    public UILabel memberTitle;
    public UILabel memberName;
    public UILabel memberScore;
    public GameObject selected;

    public Action<AllianceMemberItemRender> OnClickedHandler;


    private bool isRewardNotReady = false;

	private const uint BG_BRIGHT = 0xffffff;
	private const uint BG_GREY = 0x6e6e6e;
	private const uint NAME_BIRGHT = 0xffdc9f;
	private const int MAX_TITLE = 5;

    private AllianceMemberItemData data;

    public AllianceMemberItemData Data { get { return data; } }

    /// <summary>
    /// The bool argument is stored as given in isRewardNotReady; when it is true, GrayOutItem greys
    /// every element regardless of the member flags.
    /// </summary>
    public void FeedData(AllianceMemberItemData data, bool isRewardReady)
    {
        this.isRewardNotReady = isRewardReady;

        FeedData(data);
    }

    public void FeedData(AllianceMemberItemData data)
    {
        this.data = data;
        UpdateUI();
    }

    private void UpdateUI()
    {
        long tmp = data.title;
        // The rank is capped at MAX_TITLE but has no lower bound, so a title of 7 shows "R5" and a
        // title of 0 shows "R0".
        if (tmp > MAX_TITLE) tmp = MAX_TITLE;
		memberTitle.text = "R"+tmp.ToString();
        memberName.text = data.name;
        memberScore.text = data.score.ToString();

        GrayOutItem();
    }

	private void GrayOutItem()
	{
		// This flag is checked before the member-state flags; both branches apply the same grey to
		// the background and all three labels.
		if (isRewardNotReady)
		{
			bg.color = Utils.GetColorFromHex(BG_GREY);
			memberTitle.color = Utils.GetColorFromHex(BG_GREY);
			memberName.color = Utils.GetColorFromHex(BG_GREY);
			memberScore.color = Utils.GetColorFromHex(BG_GREY);
		}

		else if (data.hasBeenDistributed || data.hasLeftAlliace || data.hasNotContributed)
		{
			bg.color = Utils.GetColorFromHex(BG_GREY);
			memberTitle.color = Utils.GetColorFromHex(BG_GREY);
			memberName.color = Utils.GetColorFromHex(BG_GREY);
			memberScore.color = Utils.GetColorFromHex(BG_GREY);
		}
		else
		{
			bg.color = Utils.GetColorFromHex(BG_BRIGHT);
			memberTitle.color = Utils.GetColorFromHex(BG_BRIGHT);
			// Only the name takes the warm highlight colour; the background, title and score use
			// BG_BRIGHT.
			memberName.color = Utils.GetColorFromHex(NAME_BIRGHT);
			memberScore.color = Utils.GetColorFromHex(BG_BRIGHT);
		}
	}

    /// <summary>
    /// Write-only: it shows or hides the selection highlight and keeps no state.
    /// </summary>
    public bool Select
    {
        set
        {
            NGUITools.SetActive(selected, value);
        }
    }
    public void OnClick()
    {
        if(OnClickedHandler != null)
        {
            OnClickedHandler(this);
        }
    }
}

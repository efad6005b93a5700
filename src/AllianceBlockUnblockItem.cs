/*
 * Row view shared by the search list and the blocked list. SetDetails stores the member id and
 * fills the labels and portrait, and each button handler reports that id through whichever
 * callback the owning dialog attached.
 */
using System;
using UnityEngine;

public class AllianceBlockUnblockItem : MonoBehaviour
{
    public Action<long> onBlockBtnPressed;
    public Action<long> onUnblockBtnPressed;

    public UILabel mName;
    public UILabel mPower;
    public UILabel mLevel;
    public UITexture mPortrait;

    /// <summary>
    /// Stays -1 until SetDetails runs, so a press before then reports -1.
    /// </summary>
    private long m_MemberID = -1;

    public void SetDetails(long memberID, string name, long portrait, long power, long level, string customIconUrl, long lordTitleId)
    {
        m_MemberID = memberID;
        mName.text = name;
        mPower.text = power.ToString();
        mLevel.text = level.ToString();
        CustomIconLoader.Instance.requestCustomIcon(mPortrait, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait.ToString(), customIconUrl, false);
        LordTitlePayload.Instance.ApplyUserAvator(mPortrait, lordTitleId, 1);
    }

    public void OnBlockBtnPressed()
    {
        if (onBlockBtnPressed != null)
        {
            onBlockBtnPressed(m_MemberID);
        }
    }

    public void OnUnblockBtnPressed()
    {
        if (onUnblockBtnPressed != null)
        {
            onUnblockBtnPressed(m_MemberID);
        }
    }
}

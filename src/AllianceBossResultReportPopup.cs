using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Mail sent when the alliance boss event ends: the result text and the rewards attached to it,
/// which can be collected once.
/// </summary>
public class AllianceBossResultReportPopup : BaseReportPopup
{
    public UILabel titleLabel;
    public UILabel contentLabel;
    public UIGrid rewardGrid;
    /// <summary>One icon per attached reward; the template stays hidden and is cloned.</summary>
    public Icon rewardTemplate;
    public UIButton collectBtn;

    private readonly List<GameObject> _rewardIcons = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/AllianceBoss/alliance_boss_report");
        titleLabel.text = maildata.GetTitleString();
        contentLabel.text = maildata.GetBodyString();
        ShowRewards();
        // Mails without attachments keep the button hidden.
        collectBtn.gameObject.SetActive(_rewardIcons.Count > 0);
        collectBtn.isEnabled = maildata.CanReceiveAttachment();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRewards();
    }

    void ShowRewards()
    {
        ClearRewards();
        rewardTemplate.gameObject.SetActive(false);
        foreach (IconData data in AnalyzeCollectedRewards().data)
        {
            GameObject go = NGUITools.AddChild(rewardGrid.gameObject, rewardTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<Icon>().FeedData(data);
            _rewardIcons.Add(go);
        }
        rewardGrid.repositionNow = true;
    }

    void ClearRewards()
    {
        for (int i = 0; i < _rewardIcons.Count; i++)
        {
            Destroy(_rewardIcons[i]);
        }
        _rewardIcons.Clear();
    }

    public void OnCollectBtnClicked()
    {
        // Disabled at once so a second tap cannot claim twice while the request is pending.
        collectBtn.isEnabled = false;
        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, maildata.mailID, (bool ok, object data) =>
        {
            if (ok)
            {
                // 2 marks the attachment as collected.
                maildata.attachment_status = 2;
                AudioManager.Instance.PlaySound("sfx_mail_reward");
            }
            else if (!_state.isStatesInvalid)
            {
                collectBtn.isEnabled = maildata.CanReceiveAttachment();
            }
        });
    }
}

using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// How to earn points in an alliance event ("Activity/AllianceEventHowToPopup"), opened with an
/// AllianceActivityRequirementPopup.Parameter: one line per requirement of the current stage.
/// </summary>
public class AllianceEventHowToPopup : Popup
{
    public UILabel title;
    public UILabel content;
    public UIScrollView scrollView;

    private ActivityBaseData _data;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        AllianceActivityRequirementPopup.Parameter param = orgParam as AllianceActivityRequirementPopup.Parameter;
        _data = param != null ? param.data : null;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        title.text = Utils.XLAT("event_how_to_get_points_button");
        IRankUIRewardData detail = _data as IRankUIRewardData;
        List<string> lines = detail != null ? detail.GetRequirementDesc() : new List<string>();
        content.text = string.Join("\n", lines.ToArray());
        scrollView.ResetPosition();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}

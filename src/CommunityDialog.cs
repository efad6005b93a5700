using UnityEngine;
using UI;

/// <summary>
/// The game's community from the settings ("Community/CommunityDialog"): the fan page opens in the
/// browser.
/// </summary>
public class CommunityDialog : Dialog
{
    public UILabel title;
    public UILabel description;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        title.text = Utils.XLAT("settings_uppercase_community");
        description.text = Utils.XLAT("settings_community_description");
    }

    public void OnFacebookClick()
    {
        Application.OpenURL(NetApi.inst.FacebookURL);
    }
}

using System.Collections;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// A moderator mutes a player in chat ("Chat/ChatMutePopup"), opened from a mail once the player's
/// basic info is loaded: the player's portrait and name, the mute length in hours, and the mute
/// ("Player:mute" with the target and the length in seconds).
/// </summary>
public class ChatMutePopup : Popup
{
    public class Paramer : PopupParameter
    {
        /// <summary>Empty when the name is to be read from the loaded user data.</summary>
        public string personalName;
        public long personalUid;
        public string senderCustomIcon;
        public long personLordTitleId;
        public int personIcon;
    }

    private const int DEFAULT_HOURS = 1;

    public UITexture portrait;
    public UILabel nameLabel;
    public UIInput hoursInput;
    public UIButton muteButton;

    private Paramer _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Paramer ?? new Paramer();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        string name = _param.personalName;
        if (string.IsNullOrEmpty(name))
        {
            UserData user = DBManager.inst.DB_User.Get(_param.personalUid);
            name = user != null ? user.userName : string.Empty;
        }
        nameLabel.text = name;
        CustomIconLoader.Instance.requestCustomIcon(portrait, UserData.GetPortraitIconPath(_param.personIcon), _param.senderCustomIcon);
        LordTitlePayload.Instance.ApplyUserAvator(portrait, _param.personLordTitleId, 1);
        hoursInput.value = DEFAULT_HOURS.ToString();
        muteButton.isEnabled = true;
    }

    public void OnHoursChanged()
    {
        muteButton.isEnabled = Hours > 0;
    }

    private int Hours
    {
        get
        {
            int hours;
            return int.TryParse(hoursInput.value, out hours) ? hours : 0;
        }
    }

    public void OnMuteClick()
    {
        int hours = Hours;
        if (hours <= 0)
            return;
        muteButton.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["target_uid"] = _param.personalUid;
        postData["time"] = hours * 3600;
        MessageHub.inst.GetPortByAction(PortType.PLAYER_MUTE_USER).SendRequest(postData, (bool ret, object data) =>
        {
            if (this == null || !IsShown)
                return;
            if (ret)
            {
                UIManager.inst.ClosePopup(ID, null);
            }
            else
            {
                muteButton.isEnabled = true;
            }
        }, true);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}

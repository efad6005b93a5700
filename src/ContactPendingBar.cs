/*
 * Shows one pending contact invitation. Setup stores the uid and fills the icon, the lord-title
 * frame and the name from the local user record. Each button handler acts on that stored uid:
 * deny, accept, or open the detailed player profile.
 */
using I2.Loc;
using System;
using UI;
using UnityEngine;

public class ContactPendingBar : MonoBehaviour
    {
        private long _uid;
        [SerializeField]
        private Panel panel;

        public void Setup(long uid)
        {
            _uid = uid;
            var user = DB.DBManager.inst.DB_User.Get(uid);
            // With no user record for the uid, the bar keeps the prefab's icon and name, but the
            // buttons still act on the stored uid.
            if (user != null)
            {
                CustomIconLoader.Instance.requestCustomIcon(panel.userIcon, DB.UserData.GetPortraitIconPath(user.portrait), user.Icon, false);
                LordTitlePayload.Instance.ApplyUserAvator(this.panel.userIcon, user.LordTitle, 1);
                panel.userName.text = user.userName_Kingdom_Alliance_Name;
            }
        }

        public void OnIgnoreButtonClick()
        {
            ContactManager.DenyInvited(_uid, null);
        }

        public void OnAcceptButtonClick()
        {
            ContactManager.AcceptInvited(_uid, null);
        }

        public void OnPlayerInfoButtonClick()
        {
            // All popups are closed first, so the profile dialog opens with nothing stacked over
            // it.
            UIManager.inst.CloseAllPopup(null);
            UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter() { uid = this._uid }, true, true, true);
        }


        [Serializable]
        protected class Panel
        {
            public UITexture userIcon;
            public UILabel userName;
            public UIButton BT_ignore;
            public UIButton BT_accept;
        }
    }

/*
 * Shows the relocation activity popup in one of two modes chosen by Parameter.IsIn. It lists the
 * other participating kingdoms and sets the labels and buttons for that mode. A per-second
 * Oscillator subscription made in OnShow and removed in OnHide keeps the countdown labels current.
 * In the outbound mode, the relocation button passes through a punishment check and an optional
 * king confirmation before it closes the UI and opens the world map.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerRelocationActivityPopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        /// <summary>
        /// Selects the mode. OnShow and OnSecond both branch on it.
        /// </summary>
        public bool IsIn;
    }

    public UILabel LabelTime;
    public UILabel LabelPunishTime;
    public UILabel LabelPunishTip;
    public UILabel LabelTip;
    public UILabel LabelList;

    public UIButton ButtonRelocation;
    public UILabel LabelCDTime;

    public UIButton ButtonHelp;

    public UILabel LabelKingdom;
    public UIGrid GridKingdom;

    /// <summary>
    /// Copied from the parameter in OnShow, because OnSecond runs later without access to that
    /// parameter.
    /// </summary>
    bool isIn = false;

    public override void OnShow(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // The parameter must be a Parameter instance. Any other value makes the next line
        // dereference null.
        Parameter param = orgParam as Parameter;

        this.isIn = param.IsIn;
        var actData = this.isIn ? ActivityManager.Intance.OutRelocationData : ActivityManager.Intance.InRelocationData;
        // Each kingdom except the player's own gets a clone of the LabelKingdom template, parented
        // under GridKingdom. The template is then hidden so that only the clones show.
        for (int i = 0; i < actData.DataList.Count; i++)
        {
            ServerRelocationData data = actData.DataList[i];
            if (ServerRelocationManager.Instance.IsMyKingdom(data.WorldID))
                continue;

            UILabel label = GameObject.Instantiate(LabelKingdom.gameObject).GetComponent<UILabel>();
            label.transform.parent = GridKingdom.transform;
            label.transform.localPosition = Vector3.zero;
            label.transform.localScale = Vector3.one;
            label.text = string.Format("{0} #{1}", Utils.XLAT("id_uppercase_kingdom"), data.WorldID);
        }
        LabelKingdom.gameObject.SetActive(false);
        GridKingdom.Reposition();


        if (!isIn)
        {
            // punishTime is true when CheckPunishTime reports false. cdTime is true while
            // GetNextTime returns a positive remainder.
            bool punishTime = !ServerRelocationManager.Instance.CheckPunishTime();
            bool cdTime = ServerRelocationManager.Instance.GetNextTime() > 0;
            // While the cooldown runs, only the CD label is visible. Once it ends, the relocation
            // button and punish tip appear, and the punish time label appears only if punishTime
            // is also true.
            Utils.SetActive(LabelPunishTime.gameObject, !cdTime && punishTime);
            Utils.SetActive(LabelPunishTip.gameObject, !cdTime);
            Utils.SetActive(ButtonRelocation.gameObject, !cdTime);
            Utils.SetActive(LabelCDTime.gameObject, cdTime);

            Utils.SetActive(ButtonHelp.gameObject, true);

            LabelTip.text = Utils.XLAT("event_relocation_story_description");
            LabelPunishTip.text = Utils.XLAT(punishTime ? "event_relocation_story_description" : "event_relocation_defeat_enemies_cd_description");
            LabelList.text = Utils.XLAT("event_relocation_enter_kingdom_title");
        }
        else
        {
            // In the inbound mode nothing here can be pressed except close, so the relocation
            // controls and help button are hidden.
            Utils.SetActive(ButtonRelocation.gameObject, false);
            Utils.SetActive(LabelPunishTime.gameObject, false);
            Utils.SetActive(LabelPunishTip.gameObject, false);
            Utils.SetActive(LabelCDTime.gameObject, false);

            Utils.SetActive(ButtonHelp.gameObject, false);

            LabelTip.text = Utils.XLAT("event_relocate_merlin_portal_description");
            LabelList.text = Utils.XLAT("event_relocations_teleport_kingdom_list_name");
        }

        UIEventListener.Get(ButtonRelocation.gameObject).onClick = OnRelocationClick;
        UIEventListener.Get(ButtonHelp.gameObject).onClick = OnHelpClick;

        // OnSecond(0) runs once immediately so the labels are filled before the first tick
        // arrives.
        Oscillator.Instance.secondEvent += OnSecond;
        OnSecond(0);
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        UIEventListener.Get(ButtonRelocation.gameObject).onClick = null;
        UIEventListener.Get(ButtonHelp.gameObject).onClick = null;
        // The per-second handler is removed only when the Oscillator reports it is available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    public void OnCloseBtnClicked()
    {
        UI.UIManager.inst.ClosePopup(this.ID, null);
    }

    private void OnSecond(int second)
    {
        // In the outbound mode, the label visibility set in OnShow is updated again on every tick.
        var actData = this.isIn ? ActivityManager.Intance.InRelocationData : ActivityManager.Intance.OutRelocationData;
        LabelTime.text = Utils.FormatTime(actData.RemainTime, true, false, true);
        if (!isIn)
        {
            long now = NetServerTime.inst.ServerTimestamp;
            long cdRemainTime = ServerRelocationManager.Instance.GetNextTime();
            bool cdTime = cdRemainTime > 0;
            Utils.SetActive(LabelCDTime.gameObject, cdTime);
            if (cdTime)
            {
                LabelCDTime.text = Utils.XLAT("event_relocation_move_cd_name") + Utils.FormatTime(cdRemainTime, true, false, true);
            }
            else
            {
                long punishTime = ServerRelocationManager.Instance.GetPunishTime();
                // The punish value is an end timestamp. For example, an end of 1000 with now at
                // 940 shows 60 seconds, and the label stays visible while the end is at or after
                // now.
                bool punishTimeOn = punishTime >= now;
                Utils.SetActive(LabelPunishTime.gameObject, punishTimeOn);
                if (punishTimeOn)
                {
                    LabelPunishTime.text = Utils.XLAT("event_relocation_punish_cd_name") + Utils.FormatTime(punishTime-now, false, false, true);
                }
            }
        }
    }

    private void OnRelocationClick(GameObject go)
    {
        // The punishment check comes first. A king gets an extra confirmation step, which calls
        // ShowRelocationWorldMap only when it completes.
        if (!ServerRelocationManager.Instance.CheckPunishTime())
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("event_relocate_punish_alert_cd_description"));
            return;
        }
        if (PlayerData.inst.userData.IsKing)
        {
            ServerRelocationManager.Instance.ShowKingConfirm(ShowRelocationWorldMap);
        }
        else
        {
            ShowRelocationWorldMap();
        }
    }

    private void OnHelpClick(GameObject go)
    {
        // The stronghold level from the outbound data is passed as placeholder "0" of the help
        // text.
        var actData = ActivityManager.Intance.OutRelocationData;
        Dictionary<string, string> dictionary = new Dictionary<string, string>()
        {
            { "0", actData.StrongholdLevel.ToString() },
        };
        UI.UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
        {
            id = "help_event_relocate",
            descParam = dictionary
        });
    }

    private void ShowRelocationWorldMap()
    {
        // Cooldown and punishment are checked again because this can run after the king's
        // confirmation, when either state may have changed.
        if (ServerRelocationManager.Instance.GetNextTime() > 0 || !ServerRelocationManager.Instance.CheckPunishTime())
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("event_relocate_door_unopened_description"));
            return;
        }
        // This popup and the current dialog close before the world map opens.
        UI.UIManager.inst.ClosePopup(this.ID, null);
        UI.UIManager.inst.CloseDlg(null);
        ServerRelocationManager.Instance.ShowWorldMap();
    }
}

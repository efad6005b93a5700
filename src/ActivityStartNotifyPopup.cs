/*
 * Popup announcing that an activity has started, with knight texts or gold event texts chosen by
 * the parameter. Confirming closes it and mounts a hint on the scene object named "activity" if
 * one exists. Closing only closes it. Reset wires the panel labels from fixed child paths.
 */
using System;
using UnityEngine;
using UI;

public class ActivityStartNotifyPopup : Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public long activityId = 0;
        public bool isKnight = false;
    }
    
    [Serializable]
    public class Panel
    {
        public UILabel title;
        public UILabel description;
    }

    [SerializeField]
    private Panel panel;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // Without a Parameter, the labels keep whatever text they already had.
        if (param != null)
        {
            if (param.isKnight)
            {
                this.panel.title.text = Utils.XLAT("event_fallen_knight_name");
                this.panel.description.text = Utils.XLAT("event_fallen_knight_description");
            }
            else
            {
                this.panel.title.text = Utils.XLAT("event_gold_event_name");
                this.panel.description.text = Utils.XLAT("event_gold_event_description");
            }
        }
    }

    public void OnButtonClick()
    {
        UIManager.inst.ClosePopup(this.ID);

        // If no scene object has this name, the popup just closes without a hint.
        GameObject go = GameObject.Find("activity");
        if (go != null)
        {
            LinkerHub.Instance.MountHint(go.transform);
        }
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(this.ID);
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset. If a child path is
    /// missing, Find returns null and the next line throws.
    /// </summary>
    public void Reset()
    {
        Transform temp = this.transform.Find("LittleTitle/rewards");
        panel.title = temp.GetComponent<UILabel>();

        temp = this.transform.Find("DiscriptionLabel");
        panel.description = temp.GetComponent<UILabel>();
    }
}

/*
 * Tooltip popup that shows the total, chapel and hospital blessing rates passed in its parameter
 * and places itself beside a focus transform. OnOpen copies the parameter fields and calls
 * UpdateUI, which fills the labels. UpdateUI then defers Reposition to the end of the frame, so
 * the widget bounds are measured after the new text is laid out.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class ChapelTipDetailPopup : Popup
{
    #region Parameter
    public class Parameter : UI.Popup.PopupParameter
    {
        public Transform focus;
        public long totalSpeed;
        public long chapelSpeed;
        public long hospitalSpeed;
    }
    #endregion

    #region Public Property
    public GameObject root;
    public UILabel totalName;
    public UILabel baseName;
    public UILabel hospitalName;
    public UILabel totalSpeed;
    public UILabel chapelSpeed;
    public UILabel baseSpeed;
    public UILabel hospitalSpeed;
    public UILabel des1;
    public UILabel des2;

    private const string COLLECT_SPEED = "sanctum_grace_collected_status";
    private const string CHAPEL = "sanctum_monastry_name";
    private const string HOSPITAL = "id_hospital";
    private const string MINITE_COUNTER = "sanctum_minutes_counter_status";
    private const string DES1 = "sanctum_blessing_gathering_speed_description";
    private const string DES2 = "sanctum_hospital_blessing_gathering_speed_description";

    private Transform focus;

    private long totalSpeedValue;
    private long chapelSpeedValue;
    private long hospitalSpeedValue;
    #endregion

    #region Init
    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Without a parameter nothing is filled and focus stays null.
        if (orgParam == null){
            return;
        }
        Parameter param = orgParam as Parameter;
        focus = param.focus;
        totalSpeedValue = param.totalSpeed;
        chapelSpeedValue = param.chapelSpeed;
        hospitalSpeedValue = param.hospitalSpeed;
        UpdateUI();
    }

    private void UpdateUI()
    {
        totalName.text = Utils.XLAT("boost_type_grace");
        baseName.text = Utils.XLAT(CHAPEL);
        hospitalName.text = Utils.XLAT(HOSPITAL);

        des1.text = Utils.XLAT(DES1);
        des2.text = Utils.XLAT(DES2);

        System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
        para.Add("0", totalSpeedValue.ToString());
        totalSpeed.text = ScriptLocalization.GetWithPara(MINITE_COUNTER, para, true);
        // The multipliers are longs scaled by 100, so 1 shows as x100%; zero or negative values
        // show "0". NGUI colour tags make the chapel value green and the hospital value red.
        string first = chapelSpeedValue > 0 ? string.Format("x{0}%", chapelSpeedValue * 100) : "0";
        baseSpeed.text = string.Format("[43E024]{0}[-]", first);
        string second = hospitalSpeedValue > 0 ? string.Format("x{0}%", hospitalSpeedValue * 100) : "0";
        hospitalSpeed.text = string.Format("[ff0000]{0}[-]", second);
        Utils.ExecuteAtTheEndOfFrame(Reposition);
    }
    #endregion

    #region Backgroud
    /// <summary>
    /// Works in this popup's local space, bounded by half the manual UI size. Horizontally, root
    /// goes right of the focus if it fits, else left of it, else against the left edge. Example:
    /// half width 640, focus from x 200 to 300 and a 400-wide panel: 300 + 400 = 700 fails, 200 −
    /// 400 = −200 fits, so x = −200.
    /// </summary>
    private void Reposition()
    {
        Vector3 localPos = this.transform.InverseTransformPoint(focus.position);
        Bounds dest = NGUIMath.CalculateRelativeWidgetBounds(focus);
        Bounds src = NGUIMath.CalculateRelativeWidgetBounds(transform, focus);
        Bounds rootBounds = NGUIMath.CalculateRelativeWidgetBounds(root.transform);
        int halfScreenWidth = UI.UIManager.inst.uiRoot.manualWidth / 2;
        int halfScreenHeight = UI.UIManager.inst.uiRoot.manualHeight / 2;
        Vector3 targetPos = root.transform.localPosition;

        int targetRight = (int)src.max.x;
        int targetTop = (int)src.max.y;

        int targetLeft = (int)src.min.x;
        int targetBottom = (int)src.min.y;

        int myWidth = (int)rootBounds.size.x;
        int myHeigth = (int)rootBounds.size.y;

        int letfrtationX = 0;
        int rotationY = -1;
        if (targetRight + myWidth < halfScreenWidth)
        {
            letfrtationX = targetRight;
        }
        else if (targetLeft - myWidth > -halfScreenWidth)
        {
            letfrtationX = targetLeft - myWidth;
        }
        else
        {
            letfrtationX = -halfScreenWidth;
        }
        // Vertically, y is the focus top if the panel's height fits below it, else the focus
        // bottom plus the height, else the top edge.
        if (targetTop - myHeigth > -halfScreenHeight)
            rotationY = targetTop;
        else
        {
            if (targetBottom + myHeigth < halfScreenHeight)
            {
                rotationY = targetBottom + myHeigth;
            }
            else
            {
                rotationY = halfScreenHeight;
            }
        }
        targetPos.x = letfrtationX;
        targetPos.y = rotationY;
        root.transform.localPosition = targetPos;
    }
    #endregion

    #region Command
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }
    #endregion
}

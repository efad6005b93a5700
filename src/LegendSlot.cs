/*
 * Shows one legend in a slot with a check mark. Setting a new legendId reloads the item and clears
 * the check, and a click passes the current id to onSlotClick.
 */
using UnityEngine;
using System;
using DB;

public class LegendSlot : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        public LegendItem legend;
        public GameObject Checker;
    }

    [SerializeField]
    private Panel panel;

    long _legendId;
    bool _isChecked;

    public System.Action<long> onSlotClick;

    public long legendId
    {
        get
        {
            return _legendId;
        }
        set
        {
            // Setting the same id again does nothing, so the display and check state are kept.
            if (_legendId == value)
            {
                return;
            }
            _legendId = value;
            SetHeroInfo();
        }
    }

    public bool isChecked
    {
        get
        {
            return _isChecked;
        }
        set
        {
            _isChecked = value;
            panel.Checker.SetActive(_isChecked);
        }
    }

    public void SetHeroInfo()
    {
        LegendData legendData = DBManager.inst.DB_Legend.GetLegend(this.legendId);
        LegendInfo legendInfo = ConfigManager.inst.DB_Legend.GetLegendInfo(legendData.LegendID);
        // Without config info, the item and the check mark are left as they were.
        if (legendInfo == null)
        {
            return;
        }
        panel.legend.SetData(this.legendId);
        this.isChecked = false;

    }

    public void OnSlotClick()
    {
        if (null != onSlotClick)
        {
            onSlotClick(this._legendId);
        }
    }
}

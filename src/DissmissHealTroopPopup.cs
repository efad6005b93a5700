/*
 * Dismisses some wounded troops of one unit from the city, alliance or kingdom hospital. Init
 * receives the unit's heal info and starts with all of them selected. The slider scales the count,
 * and UpdateCount keeps the label and button in step. Dismiss posts the unit id and count to the
 * action of the chosen hospital and closes.
 */
using System.Collections;
using I2.Loc;
using UI;
using UnityEngine;
using Hospital;

/// <summary>
/// Dismisses wounded troops of one unit from a hospital (the city's, the alliance's or the
/// kingdom's): the slider picks how many of the wounded go.
/// </summary>
public class DissmissHealTroopPopup : Popup
{
    public enum HospitalType
    {
        CityHospital,
        AllianceHospital,
        KingdomHospital,
    }

    public UILabel m_Title;
    public UILabel m_UnitName;
    public UILabel m_Count;
    public UITexture m_Icon;
    public UISlider m_Slider;
    public UIButton m_DismissButton;
    public UIButton m_CloseButton;

    private HealTroopInfo _info;
    private HospitalType _hospitalType;
    /// <summary>
    /// Number of troops to dismiss, from 0 to the unit's total.
    /// </summary>
    private long _count;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        if (m_DismissButton != null)
        {
            EventDelegate.Add(m_DismissButton.onClick, OnDismissPressed);
        }
        if (m_CloseButton != null)
        {
            EventDelegate.Add(m_CloseButton.onClick, OnClosePressed);
        }
        if (m_Slider != null)
        {
            EventDelegate.Add(m_Slider.onChange, OnSliderChanged);
        }
    }

    /// <summary>
    /// The unit and its wounded count, and the hospital they lie in; all of them are chosen at
    /// first.
    /// </summary>
    public void Init(HealTroopInfo info, HospitalType hospitalType)
    {
        _info = info;
        _hospitalType = hospitalType;
        // A null info leaves the count at 0 and returns before any label is filled, so the dismiss
        // button stays as the prefab set it.
        _count = info != null ? info.total : 0;
        if (info == null)
        {
            return;
        }
        Unit_StatisticsInfo unit = ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID);
        if (m_Title != null)
        {
            m_Title.text = ScriptLocalization.Get("barracks_uppercase_dismiss", true);
        }
        if (m_UnitName != null)
        {
            // Falls back to the raw unit id when the unit is not in the statistics config.
            m_UnitName.text = unit != null ? ScriptLocalization.Get(unit.Troop_Name_LOC_ID, true) : info.ID;
        }
        if (m_Icon != null && unit != null)
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, unit.Troop_ICON, null, true, false, string.Empty);
        }
        if (m_Slider != null)
        {
            // The slider starts full to match _count being the total; UpdateCount is then called
            // directly to refresh the label and button.
            m_Slider.value = 1f;
        }
        UpdateCount();
    }

    private void OnSliderChanged()
    {
        if (_info == null || m_Slider == null)
        {
            return;
        }
        // Scales the total by the slider and rounds with Mathf.Round; for example total 40 at 0.33
        // gives 13.2, so 13. Slider 0 gives 0.
        _count = (long)Mathf.Round(m_Slider.value * _info.total);
        UpdateCount();
    }

    private void UpdateCount()
    {
        if (m_Count != null && _info != null)
        {
            m_Count.text = _count + "/" + _info.total;
        }
        if (m_DismissButton != null)
        {
            // A zero count disables dismissing, matching the guard in OnDismissPressed.
            m_DismissButton.isEnabled = _count > 0;
        }
    }

    /// <summary>
    /// Sends the dismissal to the hospital's server action and closes.
    /// </summary>
    public void OnDismissPressed()
    {
        // Nothing is sent for a zero count or missing info.
        if (_info == null || _count <= 0)
        {
            return;
        }
        Hashtable troops = new Hashtable();
        // The request maps the unit id to the count to dismiss.
        troops[_info.ID] = _count;
        Hashtable postData = new Hashtable();
        postData["troops"] = troops;
        string action;
        switch (_hospitalType)
        {
            // The alliance hospital is addressed by the player's alliance id; the others by the
            // current city id.
            case HospitalType.AllianceHospital:
                postData["alliance_id"] = PlayerData.inst.allianceId;
                action = HospitalConst.ALLIANCE_DISMISS;
                break;
            case HospitalType.KingdomHospital:
                postData["city_id"] = CityManager.inst.GetCityID();
                action = HospitalConst.KINGDOM_DISMISS;
                break;
            // CityHospital, and any other value, uses the city dismiss action.
            default:
                postData["city_id"] = CityManager.inst.GetCityID();
                action = HospitalConst.CITY_DISMISS;
                break;
        }
        // Sent without a callback, and the popup closes straight away without waiting for the
        // reply.
        MessageHub.inst.GetPortByAction(action).SendRequest(postData, null, true);
        Close();
    }

    public void OnClosePressed()
    {
        Close();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        if (m_Icon != null)
        {
            BuilderFactory.Instance.Release(m_Icon);
        }
        base.OnClose(orgParam);
    }
}

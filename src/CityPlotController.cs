using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building plot of the city map. Each plot has a slot id (the slot_id of the building standing
/// on it) and a zone; a plot with no building shows itself and, tapped, offers the buildings of its
/// zone. The plots register themselves, so the buildings find their place by slot id.
/// </summary>
public class CityPlotController : MonoBehaviour
{
    /// <summary>
    /// Zone of a plot; its number is the zone ConstructionSelectDlg lists the buildings of
    /// (CityDetails.CITY_ZONE_TYPE).
    /// </summary>
    public enum PLOT_TYPE
    {
        URBAN = 0,
        RURAL = 1,
        FIXED = 2,
    }

    private const string NAME_PREFIX = "Plot";

    private static readonly Dictionary<long, CityPlotController> _plots = new Dictionary<long, CityPlotController>();

    public int SlotId;

    public PLOT_TYPE mPlotType = PLOT_TYPE.URBAN;

    /// <summary>
    /// What shows the empty plot; the plot's own object when not set.
    /// </summary>
    public GameObject mVisual;

    public int Zone
    {
        get { return (int)mPlotType; }
    }

    /// <summary>
    /// A plot named "Plot" and a number takes that number as its slot when none is set.
    /// </summary>
    private void Awake()
    {
        if (SlotId == 0 && name.StartsWith(NAME_PREFIX))
        {
            int.TryParse(name.Substring(NAME_PREFIX.Length), out SlotId);
        }
        Register();
    }

    private void OnDestroy()
    {
        CityPlotController plot;
        if (_plots.TryGetValue(SlotId, out plot) && plot == this)
        {
            _plots.Remove(SlotId);
        }
    }

    public void Register()
    {
        if (SlotId != 0)
        {
            _plots[SlotId] = this;
        }
    }

    /// <summary>
    /// A tap on the plot.
    /// </summary>
    public void OnClick()
    {
        if (CitadelSystem.IsAvailable)
        {
            CitadelSystem.inst.OnPlotClicked(this);
        }
    }

    public bool IsVisible
    {
        get
        {
            GameObject visual = mVisual != null ? mVisual : gameObject;
            return visual.activeSelf;
        }
    }

    public void Show(bool visible)
    {
        GameObject visual = mVisual != null ? mVisual : gameObject;
        visual.SetActive(visible);
    }

    public static CityPlotController Get(long slotId)
    {
        CityPlotController plot;
        _plots.TryGetValue(slotId, out plot);
        if (plot == null)
        {
            _plots.Remove(slotId);
        }
        return plot;
    }

    public static ICollection<CityPlotController> All
    {
        get { return _plots.Values; }
    }

    /// <summary>
    /// Shows or hides the empty plot of the slot; a building standing on it hides it.
    /// </summary>
    public static void SetVisible(long slotId, bool visible)
    {
        CityPlotController plot = Get(slotId);
        if (plot != null)
        {
            plot.Show(visible);
        }
    }

    /// <summary>
    /// World position of the slot's plot, zero when the slot has no plot.
    /// </summary>
    public static Vector3 GetPlotPos(long slotId)
    {
        CityPlotController plot = Get(slotId);
        return plot != null ? plot.transform.position : Vector3.zero;
    }
}

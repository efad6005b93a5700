/*
 * Shows one slot in the legend list: portrait, level, power, a march marker and troop-type icons.
 * SetData stores the id and fills the cell from the config entry and the player's legend data.
 * Clear gives a blank cell for pool reuse. HideContent hides only the content. A click reaches
 * LegendClickHandler only when the info button is active and the id is positive.
 */
using DB;
using I2.Loc;
using System;
using UI;
using UnityEngine;

public class LegendItem : MonoBehaviour
{
    public UITexture legendIconTexture;
    public UILabel legendLevel;
    public UILabel legendPower;
    public UIButton legendinfo;
    public GameObject content;
    public UISprite marchImage;
    public UIGrid grid;
    public GameObject infantry;
    public GameObject ranged;
    public GameObject cavalry;
    public GameObject siege;

    //data
    [NonSerialized]
    public long legendID;
    /// <summary>
    /// Set by the owning dialog and reset to null by Clear.
    /// </summary>
    public Action<long> LegendClickHandler;

    public void SetData(long legendid)
    {
        legendID = legendid;
        UpdateUI();
    }

    public void HideContent()
    {
        NGUITools.SetActive(content, false);
    }

    private void UpdateUI()
    {
        NGUITools.SetActive(content, true);
        LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(legendID);
        LegendData data = DBManager.inst.DB_Legend.GetLegend(legendID);

        this.legendLevel.text = ScriptLocalization.Get("id_lv", true) + data.Level.ToString() + string.Empty;
        this.legendPower.text = data.Power.ToString();
        // The march marker is visible only when Status equals 1.
        NGUITools.SetActive(this.marchImage.gameObject, data.Status == 1);
        BuilderFactory.Instance.HandyBuild(this.legendIconTexture, info.Icon, null, true, false, string.Empty);
        // Each troop icon appears only when the legend has a positive value for that type, and the
        // grid is repositioned so hidden icons leave no gaps.
        NGUITools.SetActive(this.infantry, info.Infantry > 0);
        NGUITools.SetActive(this.ranged, info.Ranged > 0);
        NGUITools.SetActive(this.cavalry, info.Cavalry > 0);
        NGUITools.SetActive(this.siege, info.Siege > 0);
        grid.repositionNow = true;
        grid.Reposition();
    }

    public void LegendIconClick()
    {
        // HideInfo turns this button off, which disables clicks on the cell.
        if (legendinfo.gameObject.activeSelf)
        {
            if (LegendClickHandler != null && legendID > 0)
            {
                LegendClickHandler(legendID);
            }
        } 
    }

    public void HideInfo()
    {
        NGUITools.SetActive(legendinfo.gameObject, false);
    }

    /// <summary>
    /// Returns the cell to its blank state: info button back on, icon texture released, content
    /// hidden and handler dropped, so a pooled cell carries nothing over.
    /// </summary>
    public void Clear()
    {
        NGUITools.SetActive(legendinfo.gameObject, true);
        BuilderFactory.Instance.Release(legendIconTexture);

        NGUITools.SetActive(content, false);
        LegendClickHandler = null;
    }
}

/*
 * Another legend cell. SetLengendInfo draws the icon from config data and shows the content and
 * the info button, and Clear releases the icon and hides them both. The caller sets legendID and
 * the handler, and a click forwards the id only when a handler exists and the id is positive.
 */
using UnityEngine;
using System;

public class LegendItemUI : MonoBehaviour
{
    public UITexture legendIconTexture;
    public UILabel legendLevel;
    public UILabel legendPower;
    public UIButton legendinfo;
    public GameObject content;

    //data
    [NonSerialized]
    public long legendID;
    public Action<long> LegendClickHandler;

    void Start()
    {

    }

    public void LegendIconClick()
    {
        if (LegendClickHandler != null && legendID > 0)
        {
            LegendClickHandler(legendID);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Only the icon is drawn; the level and power labels are not touched here.
    /// </summary>
    public void SetLengendInfo(LegendInfo info)
    {
        BuilderFactory.Instance.HandyBuild(this.legendIconTexture, info.Icon, null, true, false, string.Empty);

        NGUITools.SetActive(content, true);
        this.legendinfo.gameObject.SetActive(true);
    }

    public void Clear()
    {
        // Releasing the texture first lets the builder free it before the cell is hidden.
        BuilderFactory.Instance.Release(this.legendIconTexture);
        NGUITools.SetActive(content, false);
        this.legendinfo.gameObject.SetActive(false);
    }
}

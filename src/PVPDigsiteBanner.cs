/*
 * Shows a dig site's dig progress bar and remaining-time text on a map tile banner. UpdateUI(tile)
 * stores the tile and redraws, and while enabled the same private redraw also runs on every
 * Oscillator update tick, so the countdown advances without new tile data. Missing tile or
 * dig-site data hides the whole root node.
 */
using DB;
using System;
using UnityEngine;

public class PVPDigsiteBanner : SpriteBanner
{
    public GameObject m_RootNode;

    public UISpriteMeshProgressBar m_Slider;

    public TextMesh m_TextTime;

    private TileData m_TileData;

    public override void UpdateUI(TileData tile)
    {
        base.UpdateUI(tile);
        if (this.m_TileData != tile)
        {
            this.m_TileData = tile;
        }
        this.UpdateUI();
    }

    public void OnEnable()
    {
        Oscillator.Instance.updateEvent += new Action<double>(this.OnUpdate);
    }

    public void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= new Action<double>(this.OnUpdate);
        }
    }

    protected void OnUpdate(double delta)
    {
        this.UpdateUI();
    }

    private void UpdateUI()
    {
        if (this.m_TileData != null)
        {
            DigSiteData digSiteData = this.m_TileData.DigSiteData;
            if (digSiteData != null)
            {
                this.m_RootNode.SetActive(true);
                TreasureMapInfo treasureMapInfo = ConfigManager.inst.DB_TreasureMap.Get(digSiteData.ConfigId);
                long remainTime = 0L;
                // With no march on the tile the full DigTime remains; otherwise elapsed server
                // time is subtracted. For example, DigTime 600 started at 1000 with now 1150
                // leaves 450, and a dig_time of 600 gives progress (600-450)/600 = 0.25.
                if (this.m_TileData.MarchID == 0L)
                {
                    remainTime = digSiteData.DigTime;
                }
                else
                {
                    remainTime = digSiteData.DigTime - (NetServerTime.inst.ServerTimestamp - digSiteData.DigStartTime);
                }
                float progress = (treasureMapInfo.dig_time - remainTime) / (float)treasureMapInfo.dig_time;
                progress = Mathf.Clamp01(progress);
                remainTime = Math.Max(0L, remainTime);
                this.m_Slider.SetProgress(progress);
                this.m_TextTime.text = Utils.FormatTime1(remainTime);
            }
            else
            {
                this.OnError();
            }
        }
        else
        {
            this.OnError();
        }
    }

    private void OnError()
    {
        this.m_RootNode.SetActive(false);
    }
}

/*
 * Shows the building info panel. SeedData stores an InfoData and at once redraws its text lines
 * into the icon group and, when showtime is set, a formatted countdown into the time group. Clear
 * unsubscribes the per-second handler from the oscillator.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using Snapshot;
using UnityEngine;


public class AllianceBuildingConstructInfo : MonoBehaviour
{
    // * * * * * * * * * * * * * * * * * * * * * * * * *
    // Variables - Public (Can be accessed by other classes)
    public class InfoData
    {
        /// <summary>
        /// showtime decides whether the time group is visible. remaintime is formatted by
        /// Utils.FormatTime, and content lines go to the icon group in list order.
        /// </summary>
        public bool showtime = false;
        public long remaintime;
        public List<string> content = new List<string>();
        public bool updateTime = true;
    }

    // * * * * * * * * * * * * * * * * * * * * * * * * *
    // Variables - Serialized in Unity's Inspector
    public Icon defaultGroup;
    public GameObject timeGroup;
    public UILabel remainTime;

    // * * * * * * * * * * * * * * * * * * * * * * * * *
    // Variables - Private (only accessed by this class)
    private bool hasInited;
    private InfoData data;

    // * * * * * * * * * * * * * * * * * * * * * * * * *
    // Other Functions (Private and Public)
    
    public void SeedData(InfoData infodata)
    {
        this.data = infodata;
        UpdateData();
    }

    void UpdateData()
    {
        // If either time widget is unassigned, the time group is left as it is and only the text
        // lines are drawn.
        if (null != timeGroup && remainTime != null)
        {
            if (data.showtime)
            {
                timeGroup.SetActive(true);
                remainTime.text = Utils.FormatTime(this.data.remaintime);
            }
            else
            {
                timeGroup.SetActive(false);
            }
        }
        
        // SeedData must have supplied data before this runs, since content is read without a null
        // check.
        defaultGroup.SetData(null, data.content.ToArray());
    }

    void UpdateRemainTime()
    {
        
    }

    public void Clear()
    {
        RemoveEventHandler();
    }

    void AddEventHandler()
    {
        this.hasInited = true;
        Oscillator.Instance.secondEvent += Process;
    }

    void Process(int time)
    {
        if (data != null && data.updateTime)
        {
            UpdateRemainTime();
        }
    }

    void RemoveEventHandler()
    {
        this.hasInited = false;
        // Guarded by IsAvailable, so Clear works when no oscillator instance is available.
        if(Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= Process;
    }
}

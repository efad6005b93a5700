/*
 * Base class for the state panel data of a wonder or tower. Subclasses supply, from Data, the
 * world id, the occupant ids and the timing. This class turns them into the occupant view, the
 * state text and the countdown. Occupyer, State, Desc and RemainTime read the local databases on
 * each access rather than caching.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using I2.Loc;
using DB;

public class StateUIBaseData
{
    private string _title;

    public enum DataType
    {
        Avalon,
        Tower,
        None
    }


    public object Data { get; set; }

    public List<RecodeUIData> Recoders { get; set; }

    public List<WonderKingUIData> Kings { get; set; }

    /// <summary>
    /// Builds a new OccupyUIData on each read. It returns null when the occupying user is not in
    /// DB_User, and the alliance symbol and name stay unset when the alliance is not found.
    /// </summary>
    public OccupyUIData Occupyer
    {
        get
        {
            UserData userData = DBManager.inst.DB_User.Get(OccupyUserId);
            if (userData == null)
            {
                return null;
            }
            OccupyUIData item = new OccupyUIData();
            AllianceData allianceData = DBManager.inst.DB_Alliance.Get(OccupyAllianceId);
            if(allianceData != null)
            {
                item.Symbol = allianceData.allianceSymbolCode;
                item.AllianceName = allianceData.allianceName;
            }
            item.Icon = userData.Icon;
            item.Portrait = userData.portrait;
            item.LordTitleId = userData.LordTitle;
            item.UserName = userData.userName;

            return item;
        }
    }
    
    public virtual DataType Type
    {
        get
        {
            return DataType.None;
        }
    }

    public string State
    {
        get
        {
            // This expects a wonder record for WorldId to exist in DB_Wonder.
            WonderData wonderData = DBManager.inst.DB_Wonder.Get(WorldId);
            return wonderData.State;
        }
    }

    public string Desc
    {
        get
        {
            string key = string.Empty;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", Utils.FormatTime(RemainTime, false, false ,true));
            // "unOpen", "protected" and "fighting" map to their countdown keys. Any other state
            // leaves the key empty.
            switch (State)
            {
                case "unOpen":
                    key = "throne_preparation_status_time";
                    break;
                case "protected":
                    key = "throne_protection_status_time";
                    break;
                case "fighting":
                    key = "throne_challenge_status_time";
                    break;
            }
            return I2.Loc.ScriptLocalization.GetWithPara(key, para, true);
        }
    }

    public virtual string Title
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual string Image
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual long WorldId
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// The base reports 0, and subclasses return the ids from their own records.
    /// </summary>
    protected virtual long OccupyUserId
    {
        get
        {
            return 0;
        }
    }

    protected virtual long OccupyAllianceId
    {
        get
        {
            return 0;
        }
    }

    public virtual int RemainTime
    {
        get
        {
            WonderData wonderData = DBManager.inst.DB_Wonder.Get(WorldId);
            // Seconds left until the state changes, clamped at zero. With a change time of 1000
            // and a server time of 940 the result is 60; at server time 1010 it is -10, reported
            // as 0.
            int remainTime = ((int)wonderData.StateChangeTime - NetServerTime.inst.ServerTimestamp);
            if (remainTime < 0)
            {
                remainTime = 0;
            }
            return remainTime;
        }
    }
}

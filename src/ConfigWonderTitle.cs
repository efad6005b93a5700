/*
 * Keeps the wonder title table as dictionaries for id lookups and as a list ordered by each
 * title's sort value, and overlays server data about title holders onto that list. BuildDB fills
 * the list plus a backup list holding the same title objects. UpdateWonderTitleData can restore
 * the list from that backup, writes nomination data onto matching titles, re-sorts, and then
 * raises onWonderTitleDataUpdated.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigWonderTitle
{
    public Action onWonderTitleDataUpdated;
    public const string KING_ID = "1";
    private Dictionary<string, WonderTitleInfo> datas;
    private Dictionary<long, WonderTitleInfo> dicByUniqueId;
    private List<WonderTitleInfo> wonderTitleInfoList = new List<WonderTitleInfo>();
    private List<WonderTitleInfo> backupWonderTitleInfoList;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<WonderTitleInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
        // Rows that are null or have an empty id are left out of the list, though they remain in
        // the dictionaries.
        using(var target = datas.Values.GetEnumerator())
        {
            while (target.MoveNext())
            {
                if(target.Current == null)
                    continue;

                if (string.IsNullOrEmpty(target.Current.id))
                    continue;

                wonderTitleInfoList.Add(target.Current);
            }
        }

        wonderTitleInfoList.Sort(new Comparison<WonderTitleInfo>((a, b) =>
        {
            return a.sort.CompareTo(b.sort);
        }));

        // The backup is a new list holding the same title objects, so restoring from it brings
        // back the set and order of titles but not their field values.
        backupWonderTitleInfoList = new List<WonderTitleInfo>(wonderTitleInfoList.ToArray());
    }

    public List<WonderTitleInfo> GetWonderTitleInfoList()
    {
        return wonderTitleInfoList;
    }

    /// <summary>
    /// FindAll yields a new list, so sorting it leaves wonderTitleInfoList in its current order.
    /// </summary>
    public List<WonderTitleInfo> GetWonderTitleInfoListByType(int titleType)
    {
        if (wonderTitleInfoList != null)
        {
            List<WonderTitleInfo> tempList = wonderTitleInfoList.FindAll(x => x.titleType == titleType);
            if (tempList != null)
            {
                tempList.Sort(new Comparison<WonderTitleInfo>((a, b) =>
                {
                    return a.sort.CompareTo(b.sort);
                }));


                return tempList;
            }
        }

        return null;
    }

    public WonderTitleInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
        {
            return dicByUniqueId[interalId];
        }
        return null;
    }

    public WonderTitleInfo Get(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// A forced update restores the list from the backup and clears every title's nomination first,
    /// even when data is null. Null data then returns without re-sorting or raising
    /// onWonderTitleDataUpdated.
    /// </summary>
    public void UpdateWonderTitleData(Hashtable data, bool forceUpdate = false)
    {
        if (forceUpdate)
        {
            wonderTitleInfoList = new List<WonderTitleInfo>(backupWonderTitleInfoList.ToArray());
            wonderTitleInfoList.ForEach(x =>
            {
                x.IsNominated = false;
                x.NominatedUser = new WonderTitleInfo.NominatedUserInfo();
            });
        }

        if (data == null)
            return;

        // Each key is a title id and each value a Hashtable describing the holder. Values that are
        // not Hashtables and keys that match no title are skipped.
        var enumerator = data.Keys.GetEnumerator();
        while (enumerator.MoveNext())
        {
            string key = enumerator.Current.ToString();

            long cdTime = 0;
            long userId = 0;
            string userName = string.Empty;
            string portrait = "0";
            string icon = string.Empty;
            string allianceName = string.Empty;
            long lordTitleId = 0;

            Hashtable userInfo1 = data[key] as Hashtable;
            if (userInfo1 != null)
            {
                // The cd_time and alliance entries are read only when their keys exist; otherwise
                // the defaults above stay.
                if(userInfo1.ContainsKey("cd_time"))
                    DB.DatabaseTools.UpdateData(userInfo1, "cd_time", ref cdTime);
                DB.DatabaseTools.UpdateData(userInfo1, "uid", ref userId);
                DB.DatabaseTools.UpdateData(userInfo1, "name", ref userName);
                DB.DatabaseTools.UpdateData(userInfo1, "portrait", ref portrait);
                DB.DatabaseTools.UpdateData(userInfo1, "icon", ref icon);
                DB.DatabaseTools.UpdateData(userInfo1, "lord_title", ref lordTitleId);
                if(userInfo1.ContainsKey("alliance"))
                    DB.DatabaseTools.UpdateData(userInfo1, "alliance", ref allianceName);

                WonderTitleInfo temp = wonderTitleInfoList.Find(x => x.id == key);
                if (temp != null)
                {
                    // Removing and re-adding moves the title to the end; the sort after the loop
                    // puts it back in sort order.
                    wonderTitleInfoList.Remove(temp);

                    WonderTitleInfo.NominatedUserInfo userInfo = new WonderTitleInfo.NominatedUserInfo();
                    userInfo.TitleCdTime = cdTime;
                    userInfo.Portrait = portrait;
                    userInfo.UserId = userId;
                    userInfo.UserName = userName;
                    userInfo.UserImage = icon;
                    userInfo.LordTitleId = lordTitleId;
                    userInfo.AllianceName = allianceName;

                    // A title counts as nominated only when the holder's uid is positive.
                    temp.IsNominated = userInfo.UserId > 0 ? true : false;
                    temp.NominatedUser = userInfo;

                    wonderTitleInfoList.Add(temp);
                }
            }
        }

        wonderTitleInfoList.Sort(new Comparison<WonderTitleInfo>((a, b) =>
        {
            return a.sort.CompareTo(b.sort);
        }));

        if (onWonderTitleDataUpdated != null)
            onWonderTitleDataUpdated();
    }
}

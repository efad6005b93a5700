/*
 * Loads HUD link entries keyed by internal id through ConfigParse and returns them one at a time.
 * GetQuestLinkHudInfo gives null for ids it lacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class QuestLinkHUDInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public int ID;

    [ConfigAttribute(Name = "type")]
    public string Type;

    [ConfigAttribute(Name = "para")]
    public string Param;

    public string Description;
}

public class ConfigQuestLinkHUD
{
    public Dictionary<long, QuestLinkHUDInfo> internalId2Info;

    private ConfigParse parse = new ConfigParse();

    public ConfigQuestLinkHUD()
    {
    }

    public void BuildDB(System.Object res)
    {
        // The parser instance is kept across BuildDB calls, so it is cleared before each parse.
        parse.Clear();
        parse.Parse<QuestLinkHUDInfo, long>(res as Hashtable, "internalId", out internalId2Info);
    }

    //Use internal id only!
    public QuestLinkHUDInfo GetQuestLinkHudInfo(long internalId)
    {
        if (internalId2Info.ContainsKey(internalId))
        {
            return internalId2Info[internalId];
        }

        return null;
    }
}

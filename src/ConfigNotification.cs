/*
 * Loads notification definitions keyed by id string and by internal id, and resolves each one's
 * localized message and platform sound name. NoficationID and NoficationType hold constant id
 * strings and type codes. NoficationSetting is a serializable pair of a type code and an isOpen
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class NotificationStaticInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    
    /// <summary>
    /// Compared against the NoficationType codes below.
    /// </summary>
    [Config(Name = "type")]
    public int type;

    //using key to get the message content
    [Config(Name = "localization")]
    public string LocalizationKey = "NoHadDefaultKey";

    //using key to get local soundname;
    [Config(Name = "sound")]
    public string SoundName = string.Empty;
    bool soundInit = false;

    public string LocalMessage
    {
        get
        {
            // Looked up through I2 Localization on every read, so the text follows the current
            // language.
            return I2.Loc.ScriptLocalization.Get(LocalizationKey);
        }
    }


    public string LocalSoundName
    {
        get
        {
            // Runs once per instance. On Android it keeps only the text before the first '.' and
            // overwrites SoundName with it, so "alert.wav" becomes "alert" there and stays
            // "alert.wav" on other platforms.
            if(!soundInit)
            {
                soundInit = true;
                string[] temps = SoundName.Split('.');
                if (temps.Length > 0)
                {
                   if(Application.platform == RuntimePlatform.Android)
                   {
                       SoundName = temps[0];
                   }
                }
            }

            return SoundName;
        }
    }

    public string GetLocalMessage(Dictionary<string,string> dict)
    {
        return I2.Loc.ScriptLocalization.GetWithPara(LocalizationKey, dict);
    }

    public struct NoficationID
    {
        public const string BUILD_FINISH = "build_finish";
        public const string RESEARCH_FINISH = "research_finish";
        public const string TRAIN_FINISH = "train_finish";
        public const string TRAIN_TRAP_FINISH = "train_trap_finish";
        public const string TROOP_BACK = "troop_back";
        public const string EQUIP_PRODUCED = "equip_produced";
        public const string TIMER_CHEST = "timer_chest";
        public const string RESOURCE_BUILDING_FULL = "resource_building_full";
        public const string PROTECTION_TIME_UP = "protection_time_up";
        public const string BE_SCOUTED = "be_scouted";
        public const string BE_RALLY_TARGET = "be_rally_target";
        public const string ALLIANCE_MEMBER_RALLY = "alliance_member_rally";
        public const string MAIL_RECEIVED = "mail_received";
        public const string ALLIANCE_ACTIVITY = "alliance_activity";
        public const string ALLIANCE_R4_CHAT = "alliance_r4_chat";//联盟R4聊天
        
        /// <summary>
        /// FORGE_FINISH repeats EQUIP_PRODUCED's value and DEFAULT repeats DRAGON's, so each pair
        /// names the same notification row.
        /// </summary>
        public const string FORGE_FINISH = "equip_produced";
        public const string DRAGON = "dragon_ready";
        public const string DEFAULT = "dragon_ready";

        public const string ABYSS_START = "abyss_start";
        public const string DRAGON_KNIGHT_RESET = "dragon_knight_dungeon_cooldown_complete";
    }

    public struct NoficationType
    {
        public const int NONE = 0;
        public const int WAR = 1;
        public const int TAIN_OR_RESEARCH = 2;
        public const int MAIL = 3;
        public const int ALLIANCE = 4;
        public const int OTHER = 5;

        public const int ALLIANCE_CHAT = 6;

        public const int GVE = 7;
        public const int AUCTION = 8;
        /// <summary>
        /// No constant uses the value 9.
        /// </summary>
        public const int WORLD_AUCTION = 10;
		public const int MERLIN_TOWER = 11;
    }
}

[Serializable]
public class NoficationSetting
{
    public int type;
    /// <summary>
    /// A newly constructed setting starts with isOpen set to 1.
    /// </summary>
    public int isOpen = 1;
}

public class ConfigNotification
{
    /// <summary>
    /// Keyed by row id string; _internalId2StatiDatas holds the same rows keyed by internal id.
    /// </summary>
    Dictionary<string, NotificationStaticInfo> _shopStaticDatas;
	Dictionary<long, NotificationStaticInfo> _internalId2StatiDatas;
    ConfigParse parse = new ConfigParse();



    public void BuildDB(object res)
    {
        // A result that is not a Hashtable is logged, and both maps are left as they were.
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        parse.Parse<NotificationStaticInfo, string>(table, CONFIG_NAME.ID, out _shopStaticDatas, out _internalId2StatiDatas);
    }

    
    public NotificationStaticInfo GetData(string id)
    {
        if (_shopStaticDatas.ContainsKey(id))
        {
            return _shopStaticDatas[id];
        }

        return null;
    }

    public NotificationStaticInfo GetData(long id)
    {
        if (_internalId2StatiDatas.ContainsKey(id))
        {
            return _internalId2StatiDatas[id];
        }

        return null;
    }
}

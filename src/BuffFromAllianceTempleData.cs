/*
 * Adapts an alliance temple spell to the BuffUIData interface used by the boost menu rows; Data
 * holds the spell's config id as a boxed long. Refresh fills name and description for four known
 * spell types and takes the icon from config. Running state, remaining time and progress all come
 * from GetMagice. GetMagice looks up the active spell by config id, falls back to its type, and
 * discards spells from another alliance. Clicks open the temple skill dialog only when the
 * player's alliance temple data exists and is complete.
 */
using System;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class BuffFromAllianceTempleData : BuffUIData
{
    private static Dictionary<string, int> bkd;
    
    public BuffFromAllianceTempleData()
    {

    }
    
    public override void Refresh()
    {
        // Data must hold a boxed long; any other type throws on this cast.
        long configId = (long)Data;

        TempleSkillInfo info = ConfigManager.inst.DB_TempleSkill.GetById(configId);
     
        //名字 描述 图片
        switch (info.Type)
        {
            case "heal_speed":
                Name = ScriptLocalization.Get("boost_type_spell_heal", true);
                Desc = ScriptLocalization.Get("boost_type_spell_heal_description", true);
                break;
            case "research_speed":
                Name = ScriptLocalization.Get("boost_type_spell_research", true);
                Desc = ScriptLocalization.Get("boost_type_spell_research_description", true);
                break;
            case "building_speed":
                Name = ScriptLocalization.Get("boost_type_spell_build", true);
                Desc = ScriptLocalization.Get("boost_type_spell_build_description", true);
                break;
            case "gather_speed":
                Name = ScriptLocalization.Get("boost_type_spell_gather", true);
                Desc = ScriptLocalization.Get("boost_type_spell_gather_description", true);
                break;
            // Unknown types keep whatever Name and Desc held before.
            default:
                break;
        }
        IconPath = info.IconPath;
    }

    public override void OnMenuItemClick()
    {
        if (ListenerClick())
        {
            UIManager.inst.OpenDlg("Alliance/AllianceTempleSkillDlg");
        }
    }
    
    public override bool ListenerClick()
    {
        if (PlayerData.inst.allianceId < 0)
        {
            return false;
        }
        
        AllianceTempleData skData = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData();
        // No temple record, or a temple that is not complete, blocks the click.
        if(skData == null || !skData.IsComplete)
        {
            return false;
        }
        
        return true;
    }
    
    public override long RemainTime()
    {
        if (!IsRunning())
        {
            return 0;
        }
        
        AllianceMagicData magicData = GetMagice();
        // Time left from the server clock; e.g. TimerEnd 1000 at server timestamp 700 gives 300.
        return magicData.TimerEnd - NetServerTime.inst.ServerTimestamp;         
    }

    public override bool IsRunning()
    {
        return GetMagice() != null;
    }

    private AllianceMagicData GetMagice()
    {
        long configId = (long) Data;
        AllianceMagicData data = DBManager.inst.DB_AllianceMagic.GetBySkillConfigId(configId);

        if (data == null)
        {//非主法术下的 获取方法
            // When no spell matches the config id, an active spell of the same type counts
            // instead.
            TempleSkillInfo info = ConfigManager.inst.DB_TempleSkill.GetById(configId);
            data = DBManager.inst.DB_AllianceMagic.GetBySkillType(info.Type);
        }

        // A spell belonging to a different alliance is treated as not running.
        if (data != null && data.AllianceId != PlayerData.inst.allianceId)//不是本联盟下的法术
            return null;

        return data;
    }

    public override float GetProgressValue()
    {
        if (!IsRunning())
        {
            return 0;
        }
        
        long configId = (long) Data;

        AllianceMagicData magicData = GetMagice();
        TempleSkillInfo info = ConfigManager.inst.DB_TempleSkill.GetById(configId); 
        
        // Progress is time left over DonationTime, so 300 left of 1200 gives 0.25 and the bar
        // drains toward 0.
        float totalTime = info.DonationTime;
        float leftTime = magicData.TimerEnd - NetServerTime.inst.ServerTimestamp;
        
        float value = leftTime / totalTime;

        return value;
    }
}

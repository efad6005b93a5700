/*
 * Turns server hashtables into opponent records for dragon knight PvP mop-up and builds the
 * result-popup parameter for one fight. GenPvpUserPayload.Decode reads the "pvp_user" array and
 * hands each element to DKPvPUser.Decode, which fills uid, dungeonLevel, skill ids and talent
 * levels. After a battle, MakeLog pairs the local player's data as source with this opponent's as
 * target and stores the result in param.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public class DKPvPUser
{
    #region parameters
    // server data and functions
    public long uid;
    /// <summary>
    /// The opponent's dungeon level, used as the key for per-level mop-up results.
    /// </summary>
    public long dungeonLevel;    
    /// <summary>
    /// Skill ids in server order. Entries whose text does not parse as a long are dropped.
    /// </summary>
    public List<long> skills = new List<long>();
    /// <summary>
    /// Talent level per slot number, read through GetTalent.
    /// </summary>
    public Dictionary<int, int> talents = new Dictionary<int, int>();
    public DragonKnightPVPResultPopup.Parameter param;
    #endregion
    
    public DKPvPUser()
    {

    }

    public void Decode(object data)
    {
        // Skills are cleared first so that decoding again does not append. Input that is not a
        // Hashtable leaves skills empty.
        skills.Clear();
        var dic = data as Hashtable;
        if (dic == null)
            return;
        DatabaseTools.UpdateData(dic, "uid", ref uid);
        DatabaseTools.UpdateData(dic, "dungeon_level", ref dungeonLevel);        
        var skillArray = dic["skill"] as ArrayList;
        if (skillArray != null)
        {
            for (int i = 0; i < skillArray.Count; ++i)
            {
                long skill;
                // Parsing the ToString text accepts ids that are boxed as any numeric type or sent
                // as strings.
                if (long.TryParse(skillArray[i].ToString(), out skill))
                    skills.Add(skill);
            }
        }

        var talentHash = dic["talent"] as Hashtable;
        if (talentHash != null)
        {
            var iter = talentHash.GetEnumerator();
            while (iter.MoveNext())
            {
                int slot;
                int lv;
                // A pair is kept only when both the slot key and the level value parse as int.
                if (int.TryParse(iter.Key.ToString(), out slot) && int.TryParse(iter.Value.ToString(), out lv))
                    talents.Add(slot, lv);
            }
        }
    }

    /// <summary>
    /// Returns 0 for a slot with no entry, because TryGetValue leaves lv at its default.
    /// </summary>
    public int GetTalent(int slot)
    {
        int lv;
        talents.TryGetValue(slot, out lv);
        return lv;
    }

    /// <summary>
    /// Each of sourceHeal, sourceDamage, targetHeal, targetDamage, win and totalRound in data must
    /// be a boxed int, because the int cast throws for any other boxed type. The target user and
    /// dragon knight are looked up by this uid, so Decode must run first.
    /// </summary>
    public void MakeLog(Hashtable data)
    {
        param = new DragonKnightPVPResultPopup.Parameter();
        param.source = PlayerData.inst.userData;
        param.sourceAlliance = PlayerData.inst.allianceData;
        param.sourceDK = PlayerData.inst.dragonKnightData;
        param.sourceEquipments = DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(param.source.uid);
        param.sourceHeal = (int)data["sourceHeal"];
        param.sourceDamage = (int)data["sourceDamage"];
        param.sourceTalent1 = DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(1);
        param.sourceTalent2 = DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(2);
        param.sourceTalent3 = DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(3);

        param.target = DBManager.inst.DB_User.Get(uid);
        param.targetAlliance = DBManager.inst.DB_Alliance.Get(param.target.allianceId);
        param.targetDK = DBManager.inst.DB_DragonKnight.Get(uid);
        param.targetEquipments = DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(param.target.uid);
        param.targetHeal = (int)data["targetHeal"];
        param.targetDamage = (int)data["targetDamage"];
        param.targetTalent1 = GetTalent(1);
        param.targetTalent2 = GetTalent(2);
        param.targetTalent3 = GetTalent(3);

        param.win = (int)data["win"];
        param.totalRounds = (int)data["totalRound"];

        var sourceData = DBManager.inst.DB_DKArenaDB.GetCurrentData();
        var targetData = DBManager.inst.DB_DKArenaDB.GetDataById(uid);
        // A missing arena record gives 0 for that score instead of failing.
        param.oldSocre = sourceData != null ? sourceData.oldSocre : 0;
        param.score = sourceData != null ? sourceData.score : 0;
        param.oppScore = targetData != null ? targetData.score : 0;
    }    
}

public class GenPvpUserPayload
{
    public List<DKPvPUser> dkPvPUsers = new List<DKPvPUser>();

    public GenPvpUserPayload()
    {
    }

    public void Decode(object data)
    {
        // The list is cleared first, so it is empty when the input is not a Hashtable or has no
        // "pvp_user" array.
        dkPvPUsers.Clear();

        var dic = data as Hashtable;
        if (dic == null)
            return;
        
        var dataArray = dic["pvp_user"] as ArrayList;
        if (dataArray == null)
            return;

        for (int i = 0; i < dataArray.Count; i++)
        {
            var dkPvPUser = new DKPvPUser();
            // Every array element yields an entry. An element that is not a Hashtable gives a user
            // with default fields.
            dkPvPUser.Decode(dataArray[i]);
            dkPvPUsers.Add(dkPvPUser);
        }
    }
}

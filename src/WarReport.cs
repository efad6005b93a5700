/*
 * Holds the server content of a war report and turns it into display data. Win state comes from
 * winner_uid and the player's side, with disastrous reports always counted as a loss. Resource
 * rewards become four icon entries with a sign. Per-player troop, dragon and legend details are
 * grouped under "name Lv.N" keys, and totals are summed over a list of TroopDetail.
 */
using System.Collections.Generic;
using System.Collections;
using DB;

public class WarReport
{
    public WarReportContent data;
}

//对应查看战报请求中服务器返回的content
public class WarReportContent
{
    public const string iconpath = "Texture/BuildingConstruction/";

    public string k;
    public string x;
    public string y;
    public bool disastrous;
    public bool is_attacker;
    public Dictionary<string, string> resources;    //掠夺资源
    public int artifact;

    public DragonXP dragon_attr;
    public string winner_uid;

    public TroopLeader attacker;
    public TroopLeader defender;

    /// <summary>
    /// 添加legend作为战报的一部分
    /// </summary>
    public List<Hashtable> legend;

    //protocol updated from 1.181.21 for pvp1.5
    public List<TroopDetail> attacker_troop_detail;
    /// <summary>
    /// Per-player details for the defending side, read by the Summarize* and Calculate* methods.
    /// </summary>
    public List<TroopDetail> defender_troop_detail;
    public bool super_rally;
    public bool super_defend;

	public bool IsAttacker(){
        return is_attacker;
	}

    /// <summary>
    /// Compares winner_uid with the uid of the player's own side, which must not be null.
    /// </summary>
    public bool IsWinner() {
        if (disastrous)
        {
            return false;//disaster锁定为失败！
        }
		var c = IsAttacker () ? attacker : defender;
		if (winner_uid == c.uid) {
			return true;
		}
		return false;
	}

    //判断交战的目标是否是怪物
    public bool TargetIsMonster()
    {
        // True only when the defender's name is exactly "monster".
        return "monster" == defender.name;
    }

    /// <summary>
    /// Always appends four entries in the order food, wood, ore, silver. The prefix is "+" on a win
    /// and "-" otherwise; a null resources table gives four zeros.
    /// </summary>
    public void SummarizeResourceReward(ref List<IconData> res) {
        IconData d = null;
        bool iswin = IsWinner ();
        string prefix = "+";
        if (!iswin) {
            prefix = "-";
        }

        if (resources == null) {
            d = new IconData(iconpath + "food_icon", new string[] {prefix + "0"});
            res.Add (d);
            d = new IconData(iconpath + "wood_icon", new string[] {prefix + "0"});
            res.Add (d);
            d = new IconData(iconpath + "ore_icon", new string[] {prefix + "0"});
            res.Add (d);
            d = new IconData(iconpath + "silver_icon", new string[] {prefix + "0"});
            res.Add (d);
            return;
        }
        string sorc = "0", rs = "0";
        // TryGetValue sets sorc to null when the key is missing, which gives a "0" entry.
        // Otherwise the text is parsed to an int and shortened with FormatShortThousands.
        resources.TryGetValue ("food", out sorc);
        if (sorc == null) {
            rs = "0";
        }
        else {
            int foodValue = 0;
            DB.DatabaseTools.UpdateData (sorc, ref foodValue);
            rs = Utils.FormatShortThousands (foodValue); 
        }
        d = new IconData(iconpath + "food_icon", new string[]{
            prefix+rs
        });
        res.Add (d);
        resources.TryGetValue ("wood", out sorc);
        if (sorc == null) {
            rs = "0";
        }
        else {
            int woodValue = 0;
            DB.DatabaseTools.UpdateData (sorc, ref woodValue);
            rs = Utils.FormatShortThousands (woodValue);
        }
        d = new IconData(iconpath + "wood_icon", new string[]{
            prefix+rs
        });
        res.Add (d);
        resources.TryGetValue ("ore", out sorc);
        if (sorc == null) {
            rs = "0";
        }
        else {
            int oreValue = 0;
            DB.DatabaseTools.UpdateData (sorc, ref oreValue);
            rs = Utils.FormatShortThousands (oreValue);
        }
        d = new IconData(iconpath + "ore_icon", new string[]{
            prefix+rs
        });
        res.Add (d);
        resources.TryGetValue ("silver", out sorc);
        if (sorc == null) {
            rs = "0";
        }
        else {
            int silverValue = 0;
            DB.DatabaseTools.UpdateData (sorc, ref silverValue);
            rs = Utils.FormatShortThousands (silverValue);
        }
        d = new IconData(iconpath + "silver_icon", new string[]{
            prefix+rs
        });
        res.Add (d);
    }

    //汇总所有在攻防战中出现过的兵数据
    public void SummarizeAllTroopDetail(List<TroopDetail> tds, ref Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> allmytroopdetail){
        if (tds == null) return;
        foreach (var td in tds) {
            var list = new Dictionary<string, List<SoldierInfo.Data>>();
            td.SummarizeTroopDetail(ref list);
            string namelv = td.name;
            if(td.lord_level != 0)
            {
                namelv = namelv + " Lv." + td.lord_level;
            }
            allmytroopdetail.Add(namelv, list);
        }
    }
    //汇总所有在攻防战中出现过的龙数据
    public void SummarizeAllDragonDetail(List<TroopDetail> tds, ref Dictionary<string, Hashtable> alldragondetail)
    {
        // A null list adds nothing. Stores each player's dragon table under the same name and
        // level key as the troop summary.
        if (tds == null) return;
        foreach (var td in tds)
        {
            string player_data =  td.name;
            if(td.lord_level != 0)
            {
                player_data += " Lv." + td.lord_level;
            }
            alldragondetail.Add(player_data, td.dragon);
        }
    }
    //汇总所有在攻防战中出现过的英雄传记数据
    public void SummarizeAllLegendDetail(List<TroopDetail> tds, ref Dictionary<string, List<Hashtable>> alllegenddetail)
    {
        // A null list adds nothing. Stores each player's legend list under the same name and level
        // key.
        if (tds == null) return;
        foreach (var td in tds)
        {
            string player_data = td.name;
            if(td.lord_level != 0)
            {
                player_data += " Lv." + td.lord_level;
            }
            alllegenddetail.Add(player_data, td.legends);
        }
    }

    //统计全部出兵
    public long CalculateAllTroop(List<TroopDetail> tds) {
        // Unlike the Summarize methods, this and the other totals need a non-null list, since
        // foreach over null throws.
        long rs = 0;
        foreach (var td in tds) {
            rs += td.CalculateTroop ();
        }
        return rs;
    }
    //全部剩余
    public long CalculateAllTroopSurvive(List<TroopDetail> tds) {
        long rs = 0;
        foreach (var td in tds) {                  
            rs += td.CalculateTroopSurvived ();
        }
        return rs;
    }
    //全部受伤
    public long CalculateAllTroopWound(List<TroopDetail> tds) {
        long rs = 0;
        foreach (var td in tds) {                  
            rs += td.CalculateTroopWounded ();
        }
        return rs;
    }
    //全部不好的
    public long CalculateAllTroopNotGood(List<TroopDetail> tds) {
        // Counts dead plus wounded: 10 lost and 5 wounded give 15.
        long rs = 0;
        foreach (var td in tds) {
            rs += td.CalculateTroopLost();
            rs += td.CalculateTroopWounded ();
        }
        return rs;
    }
    //全部死亡
    public long CalculateAllTroopLost(List<TroopDetail> tds) {
        long rs = 0;
        foreach (var td in tds) {
            rs += td.CalculateTroopLost ();
        }
        return rs;
    }
    //全部击杀
    public long CalculateAllTroopKill(List<TroopDetail> tds) {
        long rs = 0;
        foreach (var td in tds) {            
            rs += td.CalculateTroopKill ();
        }
        return rs;
    }
    //全部损失战力
    public long CalculateAllPowerLost(List<TroopDetail> tds) {
        long rs = 0;
        foreach (var td in tds) {
            rs += td.CalculatePowerLost ();
        }
        return rs;
    }
}


//=====end 本模块使用到的数据模型=====
public class DragonXP
{
    public string lord_exp;
    public string dragon_exp;
    public string dark;
    public string light;
}

/*
 * Singleton that computes the chapel's blessing figures from city data and game config. Initialize
 * caches the stronghold level, hospital presence and chapel emptiness, then subscribes to city,
 * city map, benefit and stats data. Dispose removes those subscriptions, and the handlers turn
 * data changes into the public events the dialog listens to. Blessing accrues in up to five bands
 * chosen by the gap between the soft limit and the current blessing. CurrentBlessing and
 * CalReliveNeedTime walk these bands to project blessing forward in time, or to work out the time
 * a given gain takes.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChapelPayload
{
    /// <summary>
    /// Created on first read of Instance.
    /// </summary>
    private static ChapelPayload instance = null;

    /// <summary>
    /// Set only in Initialize; HandleStrongholdLevelUp compares the live stat against this
    /// snapshot.
    /// </summary>
    private long strongHoldLevel;

    private bool isChapelEmpty;
    public event Action AllHospitalDemolishedEvent;
    public event Action DismissTroopEvent;
    public event Action HospitalCapacityChangeEvent;
    public event Action StrongholdLevelChangedEvent;

    private bool hasHospital;

    private double currentBlessing;

    public static ChapelPayload Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ChapelPayload();
            }

            return instance;
        }
    }

    /// <summary>
    /// The events can fire only after this has run; Dispose removes the same four handlers.
    /// </summary>
    public void Initialize()
    {
        strongHoldLevel = PlayerData.inst.CityData.mStronghold.mLevel;
        hasHospital = DBManager.inst.DB_CityMap.GetCityHospitalDatas().Count > 0;
        isChapelEmpty = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops.totalTroopsCount <= 0;
        DBManager.inst.DB_City.onDataChanged += HandleOnDataChanged;
        DBManager.inst.DB_CityMap.onDataRemove += HandleOnHospitalDemolished;
        DBManager.inst.DB_Local_Benefit.onDataChanged += HandleHospitalCapacityChanged;
        DBManager.inst.DB_Stats.onDataChanged += HandleStrongholdLevelUp;
    }

    public void Dispose()
    {
        DBManager.inst.DB_City.onDataChanged -= HandleOnDataChanged;
        DBManager.inst.DB_CityMap.onDataRemove -= HandleOnHospitalDemolished;
        DBManager.inst.DB_Local_Benefit.onDataChanged -= HandleHospitalCapacityChanged;
        DBManager.inst.DB_Stats.onDataChanged -= HandleStrongholdLevelUp;
    }

    /// <summary>
    /// Fires only for the stronghold_level stat, only when its count differs from the snapshot, and
    /// only if a listener exists.
    /// </summary>
    private void HandleStrongholdLevelUp(string name)
    {
        if (name == "stronghold_level")
        {
            StatsData data = DBManager.inst.DB_Stats.Get(name);
            if (data != null && data.count != strongHoldLevel && null != StrongholdLevelChangedEvent)
            {
                StrongholdLevelChangedEvent();
            }
        }
    }

    /// <summary>
    /// Only the benefit ids hl1 and ch02 raise the capacity event.
    /// </summary>
    private void HandleHospitalCapacityChanged(string benefitId)
    {
        if (benefitId == "hl1" || benefitId == "ch02")
        {
            if (null != HospitalCapacityChangeEvent)
            {
                HospitalCapacityChangeEvent();
            }
        }
    }

    /// <summary>
    /// Called from outside this class; the dialog treats the event as a full refresh.
    /// </summary>
    public void TriggerDismissTroopEvent()
    {
        if (null != DismissTroopEvent)
        {
            DismissTroopEvent();
        }
    }

    /// <summary>
    /// cityId is ignored; the player's city is re-read, and the chapel counts as empty when its
    /// total is 0 or less.
    /// </summary>
    private void HandleOnDataChanged(long cityId)
    {
        CityTroopsInfo chapleData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
        isChapelEmpty = chapleData.totalTroopsCount > 0 ? false : true;
    }

    /// <summary>
    /// Recounts hospitals after any city map removal and raises AllHospitalDemolishedEvent each
    /// time a removal leaves none.
    /// </summary>
    private void HandleOnHospitalDemolished(CityMapData cityMapData)
    {
        List<CityMapData> cityDatas = DBManager.inst.DB_CityMap.GetCityHospitalDatas();
        if (cityDatas.Count == 0)
        {
            hasHospital = false;
            if (null != AllHospitalDemolishedEvent)
            {
                AllHospitalDemolishedEvent();
            }
        }
        else
        {
            hasHospital = true;
        }
    }

    // 判断当前是否应该显示Buff
    public bool SoftLimitBiggerThanHardLimit
    {
        get
        {
            return BlessingSoftLimit > BlessingHardLimit;
        }
    }
    // 判断当前是否当前教堂有士兵
    public bool IsChapelEmpty
    {
        get
        {
            return isChapelEmpty;
        }
    }
    // 判断当前是否存活医院
    public bool HasHospital
    {
        get
        {
            return hasHospital;
        }
    }

    // 硬阈值（祝福阈值）
    public int BlessingHardLimit
    {
        // Chapel capacity times the Blessing stat of the unit level from today's reward factor,
        // rounded up; 0 when either config entry is missing. Example: capacity 1000 and rate 2.5
        // give 2500.
        get
        {
            int hardLimit = 0;
            float blessRate = 0;
            DailyRewardFactor dailyFactor = ConfigManager.inst.DB_DailyActivies.GetCurrentRewardFactor();
            if (dailyFactor != null)
            {
                int factor = dailyFactor.unitLevel;
                Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(factor);
                if (data != null)
                {
                    blessRate = data.Blessing;
                }
            }

            hardLimit = Mathf.CeilToInt(ChapelCapacity * blessRate);
            return hardLimit;
        }
    }

    // 软阈值（当前祝福）
    public int BlessingSoftLimit
    {
        // Sums Blessing × count over every chapel troop type, skipping types without stats, then
        // rounds up. Example: 100 troops with Blessing 2 and 50 with Blessing 1.5 give 275.
        get
        {
            int softLimit = 0;
            float value = 0;
            Dictionary<string, long> troops = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops.troops;
            if (null != troops)
            {
                Dictionary<string, long>.Enumerator it = troops.GetEnumerator();
                while (it.MoveNext())
                {
                    Unit_StatisticsInfo data = ConfigManager.inst.DB_Unit_Statistics.GetData(it.Current.Key);
                    if (data != null)
                    {
                        long count = it.Current.Value;
                        value += data.Blessing * count;
                    }
                }
            }
            softLimit = Mathf.CeilToInt(value);
            return softLimit;
        }
    }

    /// <summary>
    /// Projects the stored blessing forward by the time since blessingUTime, band by band. Each
    /// pass gains what the current band allows, or what the remaining time permits at that band's
    /// rate, and subtracts the time used. Nothing accrues at or above the soft limit, or while the
    /// soft limit exceeds the hard limit. The getter also overwrites the currentBlessing field.
    /// </summary>
    public double CurrentBlessing
    {
        get
        {
            CityData cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
            currentBlessing = cityData.blessing;
            double blessingUpdateTime = cityData.blessingUTime;
            double deltaTime = NetServerTime.inst.ServerTimestamp - blessingUpdateTime;
            long limit = BlessingSoftLimit;

            while (deltaTime > 0 && currentBlessing < limit && BlessingSoftLimit <= BlessingHardLimit)
            {
                int section = Instance.CalSectionNum(limit - currentBlessing);
                if (section != 0)
                {
                    // 每秒 speed
                    double speed = Instance.CalVelocity(section);
                    // 前置 section
                    long lastSectionNum = section > 1 ? GetBlessingSection(section - 1) : 0;
                    // 当前 section
                    long currectSectionNum = CalSectionMaxValue(section);
                    // Gain left in this band: the gap minus the lower band's boundary. Example:
                    // limit 1000, blessing 700, and band 1 ending at 100 give 300 − 100 = 200; at
                    // 0.5 per second that takes 400 seconds, after which band 1 applies.
                    double diffSection = limit - currentBlessing - lastSectionNum;
                    // 时间差距 / 此段时间差距 -> 小于时加量
                    double deltaTimeEnough = Math.Min(deltaTime, diffSection / speed);
                    // 可实际获取的值 
                    double bless = Math.Min(deltaTimeEnough * speed, diffSection);
                    currentBlessing += bless;
                    deltaTime -= deltaTimeEnough;
                    // 当差距不足1时 退出循环
                    if (Utils.FloorToLong(diffSection) == 0 || Utils.FloorToLong(deltaTimeEnough) == 0)
                        break;
                }
                else
                {
                    break;
                }
            }
            return Math.Round(currentBlessing, 2);
        }
    }

    /// <summary>
    /// The base healing capacity benefit, truncated to int, is passed through the
    /// calc_healing_capacity calculation.
    /// </summary>
    public int HospitalCapacity
    {
        get
        {
            int capacity = (int)DBManager.inst.DB_Local_Benefit.Get("prop_healing_capacity_base_value").total;
            int final = ConfigManager.inst.DB_BenefitCalc.GetFinalData(capacity, "calc_healing_capacity");
            return final;
        }
    }

    /// <summary>
    /// Hospital capacity times the church rate after its benefit calculation, floored; capacity
    /// 2000 and a final rate of 0.5 give 1000.
    /// </summary>
    public int ChapelCapacity
    {
        get
        {
            float capa = 0;
            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("prop_church_capacity_rate_percent");
            if (data != null)
            {
                capa = (float)data.Value;
            }
            float final = ConfigManager.inst.DB_BenefitCalc.GetFinalData(capa, "calc_church_capacity_rate");
            return Mathf.FloorToInt(HospitalCapacity * final);
        }
    }

    // 医院对祝福的加成
    public double HospitalBuffToBless
    {
        // No injured gives 1.0 and injured equal to capacity gives 0.5; a capacity of 0 gives 0,
        // which zeroes CalVelocity.
        get
        {
            double final = 0;
            double rate = 0;
            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("wounded_soldier_influence_recovery_speed_ratio");
            if (data != null)
            {
                rate = data.Value;
            }
            if (HospitalCapacity != 0)
            {
                final = 1 / (HospitalInjuredCount * 1.0d / HospitalCapacity + 1);
            }
            return final;
        }
    }

    /// <summary>
    /// The config ratio plus 1, or 1 when the entry is missing.
    /// </summary>
    private double HospitalbuffNoSolder
    {
        get
        {
            double final = 0;
            double rate = 0;
            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("wounded_soldier_influence_recovery_speed_ratio");
            if (data != null)
            {
                rate = data.Value;
            }
            final = rate + 1;
            return final;
        }
    }
    // 医院伤兵数
    public long HospitalInjuredCount
    {
        get
        {
            long final = 0;
            final = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).hospitalTroops.totalTroopsCount;
            return final;
        }
    }

    // 获取该获取Section时的最大祝福临界
    public long GetBlessingSection(int section)
    {
        double rate = 0f;
        string key = "blessing_recovery_interval_rate" + section;
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData(key);
        if (data != null)
        {
            rate = data.Value;
        }
        long boundary = Utils.CeilToLong(rate * BlessingHardLimit);
        return Utils.CeilToLong(rate * BlessingHardLimit);
    }

    // 获取该Section的速率倍率
    public double GetVelocityRate(int section)
    {
        double rate = 0;
        string key = "blessing_recovery_speed_rate" + section;
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData(key);
        if (data != null)
        {
            rate = data.Value;
        }
        return rate;
    }

    // 当前Section的临界值
    public long CalSectionMaxValue(int sectionNum)
    {
        long maxNum = 0;
        if (sectionNum > 0)
        {
            maxNum = GetBlessingSection(sectionNum);
        }
        return maxNum;
    }

    private long Abs(long diff)
    {
        if (diff >= 0) return diff; else return -1 * diff;
    }

    // 计算倍率
    public float BaseSpeed
    {
        // The daily factor's base recovery times an integer config rate (1 if missing), divided by
        // 3600 to give a per-second value. Example: base 3600 and rate 2 give 2 per second.
        get
        {
            float baseSpeed = 0;
            int rate = 1;
            DailyRewardFactor data = ConfigManager.inst.DB_DailyActivies.GetCurrentRewardFactor();
            if (data != null)
            {
                baseSpeed = data.BlessingRecoverySpeedBase;
            }
            GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("hospital_capacity_influence_recovery_speed_rate");
            if (config != null)
            {
                rate = config.ValueInt;
            }
            return rate * baseSpeed * 1f / 3600;
        }

    }
    /// <summary>
    /// Per-second rate: base speed × band rate × hospital factor, rounded to 4 decimals. Example:
    /// 0.5 × 1.5 × 0.8 = 0.6.
    /// </summary>
    public double CalVelocity(int section)
    {
        double final = 0;
        final = BaseSpeed * GetVelocityRate(section) * HospitalBuffToBless;

        return System.Math.Round(final, 4);
    }

    public float CalBaseSpeed()
    {
        return BaseSpeed;
    }

    public double CalChapelBaseSpeed(int section)
    {
        return GetVelocityRate(section);
    }

    public double CalHospitalAffectedSpeed()
    {
        return HospitalBuffToBless;
    }

    /// <summary>
    /// Read live from the player's city on each access.
    /// </summary>
    public long CurrentChapelCount
    {
        get
        {
            CityTroopsInfo data = DBManager.inst.DB_City.Get(PlayerData.inst.cityId).chapelTroops;
            return data.totalTroopsCount;
        }
    }

    // 复活时花费的金币/H
    public int GoldToResurgencePerHour
    {
        get
        {
            int costPerHour = 0;
            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("resurrection_time_need_gold");
            if (data != null)
            {
                costPerHour = data.ValueInt;
            }
            return costPerHour;
        }
    }
    /// <summary>
    /// Picks the first band whose boundary is at least the gap, so band 1 also covers gaps of 0 or
    /// below. A gap beyond band 5's boundary gives 0, and callers then stop accruing. Example:
    /// boundaries 100, 300 and 600 with a gap of 250 give band 2.
    /// </summary>
    public int CalSectionNum(double deltaBlessing)
    {
        // 1-5
        int section = 0;
        if (deltaBlessing <= GetBlessingSection(1))
            section = 1;
        else if (GetBlessingSection(1) < deltaBlessing && deltaBlessing <= GetBlessingSection(2))
            section = 2;
        else if (GetBlessingSection(2) < deltaBlessing && deltaBlessing <= GetBlessingSection(3))
            section = 3;
        else if (GetBlessingSection(3) < deltaBlessing && deltaBlessing <= GetBlessingSection(4))
            section = 4;
        else if (GetBlessingSection(4) < deltaBlessing && deltaBlessing <= GetBlessingSection(5))
            section = 5;
        return section;
    }

    /// <summary>
    /// Seconds needed to grow from initBlessing by (fakeSoftBlessingLimit − initBlessing), stopping
    /// at the soft limit. Each pass takes the smaller of the band's remaining gain and what is
    /// still to grow, and adds that amount divided by the band's velocity. Example: 200 to gain
    /// within one band at 0.5 per second gives 400 seconds.
    /// </summary>
    public double CalReliveNeedTime(long fakeSoftBlessingLimit, double initBlessing)
    {
        double time = 0;
        double last = initBlessing;
        double deltaBlessingLimit = fakeSoftBlessingLimit - initBlessing;
        long limit = BlessingSoftLimit;

        while (deltaBlessingLimit > 0 && last < limit)
        {
            int section = CalSectionNum(limit - last);
            if (section != 0)
            {
                long lastSectionNum = section > 1 ? CalSectionMaxValue(section - 1) : 0;
                double timePass = Math.Min(limit - last - lastSectionNum, deltaBlessingLimit);
                time += timePass / CalVelocity(section);
                last += timePass;
                deltaBlessingLimit -= timePass;
                if (Utils.FloorToLong(timePass) == 0)
                    break;
            }
            else
            {
                break;
            }
        }
        return time;
    }
}

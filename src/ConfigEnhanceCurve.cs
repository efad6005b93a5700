/*
 * Reads the enhance curve table by hand rather than through ConfigParse. BuildDB maps header names
 * to column indexes, turns each data row into an EnhanceCurveInfo and passes it to PushData.
 * PushData indexes each row twice, by internal id and by curve then level, and also registers it
 * with ConfigManager. ExpPercent and ExpPercentString read both indexes to show progress toward
 * the next level. They treat a row as the last level when its level equals the number of levels on
 * its curve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

///配置表EnhanceCurveInfo对应静态数据
public class EnhanceCurveInfo
{
	public const int InvalidID = 0;

    public long InternalId = 0;//缩小运行时同一引擎计算出来的
    public string ID;               //配置表ID
    public int Curve;               //曲线id
    public int Level;               //等级（整型，不做转换数据）
    public int EssenceTotal;        //当前等级需精华
    public int EssenceDiff;         //升级所需精华
    public int EssenceSell;         //售卖可获精华
    public double BenefitIncreasePercentage;//收益提升百分百
    public double CriticalChance;   //暴击概率
    public int CriticalValue;       //暴击值
}

/// <summary>
/// Config表解析：enhance_curve.tab
/// </summary>
public class ConfigEnhance_Curve
{
	/// <summary>
	/// Keyed by the row key parsed as a long. If two keys parse to the same id, the first row wins.
	/// </summary>
	private Dictionary<long, EnhanceCurveInfo> m_EnhanceCurveDict = new Dictionary<long, EnhanceCurveInfo>();
	//索引设计为m_EnhanceCurveMatrix[曲线][等级]
    private Dictionary<int, Dictionary<int, EnhanceCurveInfo>> m_EnhanceCurveMatrix = new Dictionary<int, Dictionary<int, EnhanceCurveInfo>>();

    public void BuildDB(object res)
    {
        Hashtable hashtable = res as Hashtable;
        if (hashtable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList headers = hashtable["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }

        int IndexID                     = ConfigManager.GetIndex(headers, "id");
        int IndexCurve                  = ConfigManager.GetIndex(headers, "curve");
        int IndexLevel                  = ConfigManager.GetIndex(headers, "level");
        int IndexEssenceTotal           = ConfigManager.GetIndex(headers, "essence_total");
        int IndexEssenceDiff            = ConfigManager.GetIndex(headers, "essence_diff");
        int IndexEssenceSell            = ConfigManager.GetIndex(headers, "essence_sell");
        int IndexBenefitIncreasePercentage = ConfigManager.GetIndex(headers, "benefit_increase_percent");
        int IndexCriticalChance         = ConfigManager.GetIndex(headers, "critical_chance");
        int IndexCriticalValue          = ConfigManager.GetIndex(headers, "critical_value");

        // This removes the entry from the caller's own Hashtable. A key left in place that does
        // not parse as a long would be skipped by the loop anyway.
        hashtable.Remove("headers");

        foreach (object key in hashtable.Keys)
        {
            EnhanceCurveInfo data = new EnhanceCurveInfo();

            // Keys that are not whole numbers in long range are skipped. The parsed key becomes
            // InternalId, e.g. key "3001" gives InternalId 3001.
            if (!long.TryParse(key.ToString(), out data.InternalId))
            {
                continue;
            }

            ArrayList line = hashtable[key] as ArrayList;
            if (line == null)
            {
                continue;
            }

            data.ID = ConfigManager.GetString(line, IndexID);
            data.Curve = ConfigManager.GetInt(line, IndexCurve);
            data.Level = ConfigManager.GetInt(line, IndexLevel);
            data.EssenceTotal = ConfigManager.GetInt(line, IndexEssenceTotal);
            data.EssenceDiff = ConfigManager.GetInt(line, IndexEssenceDiff);
            data.EssenceSell = ConfigManager.GetInt(line, IndexEssenceSell);
            data.BenefitIncreasePercentage = ConfigManager.GetDouble(line, IndexBenefitIncreasePercentage);
            data.CriticalChance = ConfigManager.GetDouble(line, IndexCriticalChance);
            data.CriticalValue = ConfigManager.GetInt(line, IndexCriticalValue);

            PushData(data.InternalId, data);
        }
    }

    public void Clear()
    {
        m_EnhanceCurveDict.Clear();
		m_EnhanceCurveMatrix.Clear();
    }

    public EnhanceCurveInfo GetData(long internalId)
    {
        if (m_EnhanceCurveDict.ContainsKey(internalId))
        {
            return m_EnhanceCurveDict[internalId];
        }
        return null;
    }

    /// <summary>
    /// Requires that internalId exists, since data is used without a null check. At the last level
    /// it returns 1; otherwise it returns exp divided by EssenceDiff, e.g. exp 50 with EssenceDiff
    /// 200 gives 0.25. Because the division is done in double, an EssenceDiff of 0 gives infinity
    /// or NaN instead of throwing.
    /// </summary>
    public double ExpPercent(long internalId, double exp)
    {
        EnhanceCurveInfo data = GetData(internalId);
		
		Dictionary<int, EnhanceCurveInfo> dictCurves = null;
		
		m_EnhanceCurveMatrix.TryGetValue(data.Curve, out dictCurves);
		
		if (dictCurves != null)
		{
			// Count equals Level only at the top level when a curve's levels run 1 to N without
			// gaps, e.g. a five-level curve at Level 5.
			if (dictCurves.Count == data.Level)
			{
				return 1;
			}
		
			return exp / data.EssenceDiff;
		}
		
		return 0;
    }

    public string ExpPercentString(long internalId, int exp)
    {
        EnhanceCurveInfo data = GetData(internalId);
		
		Dictionary<int, EnhanceCurveInfo> dictCurves = null;
		
		m_EnhanceCurveMatrix.TryGetValue(data.Curve, out dictCurves);
		
		if (dictCurves != null)
		{
			if (dictCurves.Count == data.Level)
			{
				// Shows the previous level's EssenceDiff over itself, e.g. "150/150" at level 5 of
				// a five-level curve. If Level - 1 is not a key on the curve, this throws
				// KeyNotFoundException.
				EnhanceCurveInfo lastLvEnhanceCurveInfo = dictCurves[data.Level - 1];
                return string.Format("{0}/{1}", lastLvEnhanceCurveInfo.EssenceDiff, lastLvEnhanceCurveInfo.EssenceDiff);
			}
	
			// Below the last level the text is exp over this row's EssenceDiff, e.g. "50/200".
			return string.Format("{0}/{1}", exp, data.EssenceDiff);
		}
		
		return string.Format("{0}/{1}", 0, 0);
    }

    private void PushData(long internalId, EnhanceCurveInfo curveInfo)
    {
        if (!m_EnhanceCurveDict.ContainsKey(internalId))
        {
            m_EnhanceCurveDict.Add(internalId, curveInfo);
			
			Dictionary<int, EnhanceCurveInfo> dictCurves = null;
			
			if (!m_EnhanceCurveMatrix.TryGetValue(curveInfo.Curve, out dictCurves))
			{
                dictCurves = new Dictionary<int, EnhanceCurveInfo>();
                m_EnhanceCurveMatrix.Add(curveInfo.Curve, dictCurves);
			}
			
			// Add throws ArgumentException when two rows with different ids share the same curve
			// and level.
			dictCurves.Add(curveInfo.Level, curveInfo);
			
            ConfigManager.inst.AddData(internalId, curveInfo);
        }
    }
}

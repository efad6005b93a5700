/*
 * Holds the tavern wheel grade rows that BuildDB parses from a Hashtable into a dictionary keyed
 * by internal id. It answers lookups by id or by group. Until BuildDB has filled the dictionary,
 * Get returns null and GetGradesWithGroupId returns an empty list.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The tavern wheel grade table, keyed by internal id.
/// </summary>
public class ConfigTavernWheelGrade
{
    private Dictionary<long, TavernWheelGradeInfo> _datas;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<TavernWheelGradeInfo>(res as Hashtable, out _datas);
    }

    public TavernWheelGradeInfo Get(long internalId)
    {
        TavernWheelGradeInfo info = null;
        if (_datas != null)
        {
            _datas.TryGetValue(internalId, out info);
        }
        return info;
    }

    /// <summary>
    /// The grades of one wheel, lowest grade first.
    /// </summary>
    public List<TavernWheelGradeInfo> GetGradesWithGroupId(long groupId)
    {
        List<TavernWheelGradeInfo> grades = new List<TavernWheelGradeInfo>();
        if (_datas != null)
        {
            foreach (TavernWheelGradeInfo info in _datas.Values)
            {
                if (info.groupId == groupId)
                {
                    grades.Add(info);
                }
            }
        }
        // Sorts by grade, then by internal id, so equal grades keep a fixed order whatever the
        // dictionary order is; for example, grades 2, 1, 2 with ids 7, 9, 5 come out as ids 9, 5,
        // 7.
        grades.Sort((a, b) => a.grade != b.grade ? a.grade.CompareTo(b.grade) : a.internalId.CompareTo(b.internalId));
        return grades;
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }
    }
}

/*
 * Parses a gem slot rule string into a list of gem type and required level pairs. Entries are
 * separated by '|', and each entry joins a type and a level with '#'. Example: "1#3|2#5" gives two
 * conditions when both types are defined in GemType. An entry without exactly two parts is
 * skipped. An entry with an undefined type is logged as an error and skipped.
 */
using System;
using System.Collections.Generic;
using GemConstant;

public class GemSlotConditions
{
    public struct Condition
    {
        public GemType gemType;
        public int requiredLv;
    }

    public List<Condition> ConditionList
    {
        get { return m_list; }
    }

    public void Parse(string content)
    {
        // The list is cleared first, so a second Parse replaces earlier results; null or empty
        // content leaves the list empty.
        m_list.Clear();
        if ( string.IsNullOrEmpty(content) )
            return;

        string[] cArr = content.Split('|');
        for ( int i = 0; i < cArr.Length; ++i )
        {
            Condition condition = new Condition();

            string[] keyValue = cArr[i].Split('#');
            if ( keyValue.Length != 2 )
                continue;

            int type = 0;
            DB.DatabaseTools.UpdateData(keyValue[0], ref type);
            DB.DatabaseTools.UpdateData(keyValue[1], ref condition.requiredLv);

            if ( Enum.IsDefined(typeof(GemType), type) )
            {
                condition.gemType = (GemType)type;
            }
            else
            {
                D.error("GemSlotConditions parse error. Not defined type {0}", type);
                continue;
            }

            m_list.Add(condition);
        }
    }

    private List<Condition> m_list = new List<Condition>();
}

/*
 * Fills one troop entry with an icon, a localized name and a thousands-formatted count, looked up
 * by the record's internal id; an unknown id leaves the entry unchanged.
 */
using UnityEngine;

public class GveBossTroopRenderer : MonoBehaviour
{
    public UITexture m_TroopIcon;
    public UILabel m_TroopName;
    public UILabel m_TroopCount;

    public void SetData(UnitGroup.UnitRecord record)
    {
        var item = ConfigManager.inst.DB_Unit_Statistics.GetData(record.internalId);
        if (item != null)
        {
            BuilderFactory.Instance.HandyBuild(m_TroopIcon, item.Troop_ICON, null, true, false, string.Empty);
            m_TroopName.text = I2.Loc.ScriptLocalization.Get(item.Troop_Name_LOC_ID, true);
            m_TroopCount.text = Utils.FormatThousands(record.value.ToString());
        }
    }
}

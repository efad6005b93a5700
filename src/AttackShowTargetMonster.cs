using System.Collections;
using UnityEngine;

/// <summary>
/// Target of a battle replay (the Merlin tower monster): a node the monster model is attached to and
/// labels with the target's name and the attacking troop count.
/// </summary>
public class AttackShowTargetMonster : MonoBehaviour
{
    public GameObject monsterNode;
    public UILabel targetName;
    public UILabel troopCount;

    public void FeedData(MerlinTowerAttackShowPara para)
    {
        if (para == null)
            return;
        if (targetName != null)
            targetName.text = para.targetName;
        if (troopCount != null)
            troopCount.text = Utils.FormatThousands(CountTroops(para.troops).ToString());
    }

    public static long CountTroops(Hashtable troops)
    {
        long total = 0;
        if (troops == null)
            return 0;
        foreach (DictionaryEntry entry in troops)
        {
            long count = 0;
            DB.DatabaseTools.UpdateData(entry.Value, ref count);
            total += count;
        }
        return total;
    }

    public void Dispose()
    {
        if (monsterNode != null)
        {
            for (int i = monsterNode.transform.childCount - 1; i >= 0; i--)
                Destroy(monsterNode.transform.GetChild(i).gameObject);
        }
        if (targetName != null)
            targetName.text = string.Empty;
        if (troopCount != null)
            troopCount.text = string.Empty;
    }
}

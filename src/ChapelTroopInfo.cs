/*
 * MonoBehaviour holding a troop id with total and current counts, set by its constructor.
 */
using UnityEngine;

/// <summary>
/// 暗殿存放角兵的节点
/// </summary>
public class ChapelTroopInfo : MonoBehaviour
{
    public string ID;
    public long total;
    public long current;

    public ChapelTroopInfo(string id, long total, long current)
    {
        ID = id;
        this.total = total;
        this.current = current;
    }
}

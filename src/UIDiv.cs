using UnityEngine;

/// <summary>
/// Lays its active children out in rows: left to right, cellWidth apart, starting a new row
/// (cellHeight further down) after maxPerLine children (0 means one row).
/// </summary>
public class UIDiv : MonoBehaviour
{
    public float cellWidth = 100f;

    public float cellHeight = 100f;

    public int maxPerLine = 0;

    public void Reposition()
    {
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            int column = maxPerLine > 0 ? index % maxPerLine : index;
            int row = maxPerLine > 0 ? index / maxPerLine : 0;
            child.localPosition = new Vector3(column * cellWidth, -row * cellHeight, child.localPosition.z);
            index++;
        }
    }
}

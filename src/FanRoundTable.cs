using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// Runs in edit mode so the layout can be previewed; ticking m_RepositionNow lays children out
/// again.
/// </summary>
[ExecuteInEditMode]
public class FanRoundTable : MonoBehaviour
{
    public float m_Radius = 100f;
    public float m_FanAngle = 360f;
    public float m_AngleOffset = 0f;
    public bool m_RepositionNow;

    void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        var childList = GetChildList();
        int childCount = childList.Count;
        // A partial fan places its last child on the arc end, so it splits into childCount-1
        // gaps: 90 degrees and 4 children gives 30 degrees each. A full circle uses childCount
        // gaps so first and last do not overlap.
        int gapCount = (m_FanAngle < 360 && childCount > 1) ? childCount - 1 : childCount;
        // With no active children gapCount is 0 and the step is infinite, but the loop does not run.
        float stepAngle = Mathf.Deg2Rad * (m_FanAngle / gapCount);
        float angleOffset = Mathf.Deg2Rad * m_AngleOffset;

        for (int i = 0; i < childCount; i++)
        {
            float angle = angleOffset + stepAngle * i;
            float x = m_Radius * Mathf.Cos(angle);
            float y = m_Radius * Mathf.Sin(angle);
            Transform t = childList[i];
            t.localPosition = new Vector3(x, y, 0);
        }
    }

    List<Transform> GetChildList()
    {
        var childList = new List<Transform>();

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);

            // Inactive children are skipped and take no slot.
            if (child && NGUITools.GetActive(child.gameObject))
            {
                childList.Add(child);
            }
        }

        return childList;
    }

    void Update()
    {
        if (m_RepositionNow)
        {
            m_RepositionNow = false;
            Reposition();
        }
    }
}

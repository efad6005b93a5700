/*
 * Lays out a transform's active children on an arc of the given radius, spaced m_StepAngle apart
 * and centered on m_AngleOffset. It runs at Start and, in edit mode too, whenever m_RepositionNow
 * is ticked.
 */
using System.Collections.Generic;

using UnityEngine;


[ExecuteInEditMode]
public class RoundTable : MonoBehaviour
{
    public float m_Radius = 100f;
    public float m_StepAngle = 30f;
    public float m_AngleOffset;
    public bool m_RepositionNow;

    void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        var childList = GetChildList();
        int childCount = childList.Count;
        // Half the arc's span is subtracted so the children center on the offset: 3 children at 30
        // degrees span 60, giving angles offset-30, offset and offset+30.
        float halfAngle = Mathf.Deg2Rad * m_StepAngle * (childCount - 1) * 0.5f;
        float stepAngle = Mathf.Deg2Rad * m_StepAngle;
        float angleOffset = Mathf.Deg2Rad * m_AngleOffset - halfAngle;

        for (int i = 0; i < childCount; i++)
        {
            float angle = angleOffset + stepAngle * i;
            // Angle 0 points along +x, and positive angles turn toward +y.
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

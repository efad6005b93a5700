/*
 * Wraps a button bar inside a scroll view to form the forge tab strip. Button clicks are forwarded
 * to OnSelectedHandler. Setting SelectedIndex scrolls the chosen button into view, and up and down
 * flags appear when tabs lie outside the visible area after scrolling.
 */
using UnityEngine;
using System;

public class EquipmentForgeTabBar : MonoBehaviour
{
    public Action<int> OnSelectedHandler;

    public UIScrollView scrollView;
    public GameObject upFlag, downFlag;
    public UIButtonBar bar;

    /// <summary>
    /// Subscriptions exist only while the object is enabled, and OnDisable removes them.
    /// </summary>
    void OnEnable()
    {
        bar.OnSelectedHandler += ButtonBarClickHandler;
        scrollView.onStoppedMoving += OnScrollViewStopped;
        scrollView.onMomentumMove += OnScrollViewStopped;
    }

    void OnDisable()
    {
        bar.OnSelectedHandler -= ButtonBarClickHandler;
        scrollView.onStoppedMoving -= OnScrollViewStopped;
        scrollView.onMomentumMove -= OnScrollViewStopped;

    }

    void ButtonBarClickHandler(int index)
    {
        if (OnSelectedHandler != null)
            OnSelectedHandler(index);
    }

    public int SelectedIndex
    {
        get
        {
            return bar.SelectedIndex;
        }
        set
        {
            bar.SelectedIndex = value;
            // Centres on the button at twice the tab index, so tab 2 uses buttons[4].
            CenterOn(bar.buttons[SelectedIndex * 2].transform);
        }
    }

    /// <summary>
    /// Half the clip height gives the visible extent around the clip centre, and the screen height
    /// is used instead when the clip height is 0. For example, a clip centre y of 0 and a height of
    /// 400 give 200, so content reaching down to y -350 shows the down flag.
    /// </summary>
    void OnScrollViewStopped()
    {
        Vector4 clip = scrollView.panel.finalClipRegion;
        Bounds bound = scrollView.bounds;

        float halfScreenSize = clip.w == 0f ? Screen.height : clip.w * 0.5f;
        downFlag.SetActive(bound.min.y < clip.y - halfScreenSize);
        upFlag.SetActive(bound.max.y > clip.y + halfScreenSize);
    }

    public void CenterOn(Transform target)
    {
        if (scrollView != null && scrollView.panel != null)
        {
            // In NGUI corner order, corners 1 and 2 are the top-left and top-right, so the
            // reference point is the middle of the top edge.
            Vector3[] corners = scrollView.panel.worldCorners;
            Vector3 panelCenter = (corners[1] + corners[2]) * 0.5f;
            CenterOn(target, panelCenter);
        }
    }

    void CenterOn(Transform target, Vector3 panelBottom)
    {
        if (target != null && scrollView != null && scrollView.panel != null)
        {
            Transform panelTrans = scrollView.panel.cachedTransform;
            Vector3 targetPosInpanelPos = panelTrans.InverseTransformPoint(target.position);
            Vector3 bottomPosInpanelPos = panelTrans.InverseTransformPoint(panelBottom);
            // The offset is taken in panel space, zeroed on any axis the view cannot scroll, and
            // raised by half the first button's height.
            Vector3 diag = targetPosInpanelPos - bottomPosInpanelPos;
            if (!scrollView.canMoveHorizontally) diag.x = 0f;
            if (!scrollView.canMoveVertically) diag.y = 0f;
            diag.z = 0;
            diag.y += bar.buttons[0].GetComponent<UIWidget>().height/2;
            // The panel moves back by the offset while the clip offset moves forward by it, which
            // scrolls the content. RestrictWithinBounds then clamps the position at once.
            panelTrans.localPosition = panelTrans.localPosition - diag;
            Vector4 newClipOffset = scrollView.panel.clipOffset;
            newClipOffset.x += diag.x;
            newClipOffset.y += diag.y;
            scrollView.panel.clipOffset = newClipOffset;
            scrollView.RestrictWithinBounds(true);
        }
    }
}

/*
 * An auto-advancing carousel of package panels, with one knob toggle per package. SetPackageList
 * rebuilds knobs and panels, and Update does nothing useful before it is called. When there are
 * more than two packages and no drag, Update tweens the content left each interval and keeps
 * calling WrapContent while the tween runs. When the tween ends, it recenters, and OnCenter
 * updates the name label and turns on the matching knob. The selected knob's index decides which
 * package the detail popup opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class IAPStoreRotator: MonoBehaviour
{
    /// <summary>
    /// Seconds of idle time before each auto-advance.
    /// </summary>
    const float ROTATOR_INTERVAL = 5.0f;
    public UILabel m_PackageName;
    public GameObject m_PackagePrefab;
    public UIWrapContent m_WrapContent;
    public UICenterOnChild m_Center;
    public UIGrid m_PackageGrid;
    public UIScrollView m_PackageScrollView;

    public GameObject m_KnobPrefab;
    public UIGrid m_KnobGrid;

    private List<IAPStorePackagePanel> m_ItemPackageList = new List<IAPStorePackagePanel>();
    private List<UIToggle> m_KnobList = new List<UIToggle>();

    private List<IAPStorePackage> m_Packages;
    private float m_RotatorSeconds = 0.0f;
    /// <summary>
    /// True while a tween runs; Update calls WrapContent every frame during that time.
    /// </summary>
    private bool m_Rotating = false;
    private TweenPosition m_TweenPosition;

    public void SetPackageList(List<IAPStorePackage> packages)
    {
        m_Packages = packages;
        UpdateItemPackages();
    }

    public void OnShowPackageDetail()
    {
        IAPBuyConfirmPopup.Parameter p = new IAPBuyConfirmPopup.Parameter();
        // GetSelectedIndex returns -1 when no knob is on, so some knob must be selected first.
        p.package = m_Packages[GetSelectedIndex()];
        UIManager.inst.OpenPopup("IAPBuyConfirmPopup", p);
    }

    private void StopRotator()
    {
        m_RotatorSeconds = 0.0f;
        m_Rotating = false;
        if (m_TweenPosition)
        {
            m_TweenPosition.enabled = false;
        }
    }

    void Update()
    {
        // Two or fewer packages never auto-rotate, and the timer stays at zero.
        if (m_Packages == null || m_Packages.Count <= 2)
        {
            StopRotator();
            return;
        }

        // A drag resets the timer and stops any tween, so counting restarts from zero after
        // release.
        if (m_PackageScrollView.isDragging)
        {
            StopRotator();
        }
        else
        {
            // The check comes before accumulating, so the frame that fires resets the timer
            // without adding its deltaTime.
            if (m_RotatorSeconds > ROTATOR_INTERVAL)
            {
                m_RotatorSeconds = 0.0f;

                Vector3 pos = m_WrapContent.transform.localPosition;
                // Each advance moves the content 860 units left over one second.
                pos.x -= 860;

                m_TweenPosition = TweenPosition.Begin(m_WrapContent.gameObject, 1.0f, pos, false);
                m_TweenPosition.SetOnFinished(OnTweenFinished);
                m_Rotating = true;
            }
            else
            {
                m_RotatorSeconds += Time.deltaTime;
            }

            if (m_Rotating)
            {
                // Wrapping every frame moves children that leave one side over to the other during
                // the tween.
                m_WrapContent.WrapContent();
            }
        }
    }

    private void OnTweenFinished()
    {
        m_Rotating = false;
        // Recenter snaps to the nearest child, which reports the centered child through onCenter.
        m_Center.Recenter();
    }

    /// <summary>
    /// Destroys both knobs and panels; they are detached first so the grids stop laying them out
    /// this frame.
    /// </summary>
    private void ClearItemPackages()
    {
        foreach (var item in m_KnobList)
        {
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_KnobList.Clear();

        foreach (var item in m_ItemPackageList)
        {
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_ItemPackageList.Clear();
    }

    private void UpdateItemPackages()
    {
        StopRotator();

        ClearItemPackages();

        // Resets the content position before rebuilding so the new panels start from the origin.
        m_WrapContent.transform.localPosition = Vector3.zero;
        m_WrapContent.SortBasedOnScrollMovement();

        for (int i = 0; i < m_Packages.Count; i++)
        {
            GameObject knob = GameObject.Instantiate(m_KnobPrefab);
            knob.SetActive(true);
            knob.transform.parent = m_KnobGrid.transform;
            knob.transform.localScale = Vector3.one;
            UIToggle toggle = knob.GetComponent<UIToggle>();
            m_KnobList.Add(toggle);
        }

        m_KnobGrid.Reposition();

        for (int i = 0; i < m_Packages.Count; i++)
        {
            IAPStorePackage package = m_Packages[i];
            GameObject go = GameObject.Instantiate(m_PackagePrefab);
            go.SetActive(true);
            go.transform.parent = m_WrapContent.transform;
            go.transform.localScale = Vector3.one;

            IAPStorePackagePanel panel = go.GetComponent<IAPStorePackagePanel>();
            panel.SetData(package);
            m_ItemPackageList.Add(panel);
        }

        // Assigned, not added, so rebuilding never stacks handlers.
        m_Center.onCenter = OnCenter;
        m_PackageGrid.Reposition();
        m_PackageScrollView.ResetPosition();

    }

    private void OnCenter(GameObject go)
    {
        IAPStorePackagePanel renderer = go.GetComponent<IAPStorePackagePanel>();

        // Panels are created in m_Packages order, so the list index is the package index. An
        // object not in the list gives -1, which falls back to 0.
        int index = m_ItemPackageList.IndexOf(renderer);
        if (index < 0)
            index = 0;
        IAPStorePackage package = m_Packages[index];

        m_PackageName.text = I2.Loc.ScriptLocalization.Get(package.group.name, true);

        m_KnobList[index].Set(true);
    }

    /// <summary>
    /// Returns the first knob that is on, or -1 when none is.
    /// </summary>
    private int GetSelectedIndex()
    {
        for (int i = 0; i < m_KnobList.Count; i++)
        {
            if (m_KnobList[i].value)
            {
                return i;
            }
        }
        return -1;
    }
}

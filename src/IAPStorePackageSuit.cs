/*
 * A scrolling list of package banners paired with one detail renderer. SetData creates a banner
 * per package and selects the first. A banner selection reaches OnItemSelected, which shows that
 * package in m_PackageRenderer with the stored purchase callbacks. FocusPackage finds a banner by
 * group internal id, selects it and scrolls the panel so the banner sits at the view's center.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class IAPStorePackageSuit : IAPStoreRenderer
{
    public IAPStorePackageRenderer m_PackageRenderer;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;

    public GameObject m_ItemPrefab;

    public Action OnPurchaseBegin;
    public Action<long> OnPurchaseEnd;

    List<IAPStorePackageBanner> m_ItemList = new List<IAPStorePackageBanner>();

    /// <summary>
    /// Appends banners without removing earlier ones; the first call needs a non-empty list because
    /// m_ItemList[0] is read below.
    /// </summary>
    public void SetData(List<IAPStorePackage> packages)
    {
        for (int i = 0; i < packages.Count; i++)
        {
            IAPStorePackage package = packages[i];
            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Grid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            IAPStorePackageBanner renderer = go.GetComponent<IAPStorePackageBanner>();
            renderer.SetData(package, OnItemSelected);

            m_ItemList.Add(renderer);
        }

        m_ItemList[0].Select();
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    public override void UpdateUI()
    {
        m_PackageRenderer.UpdateUI();
    }

    public void FocusPackage(long groudId)
    {
        IAPStorePackageBanner banner = FindPackageItem(groudId);
        // Unity's bool conversion is false for null and for destroyed banners.
        if (banner)
        {
	        banner.Select();
	        FocusChild(banner.transform);
        }
    }

    private void OnItemSelected(IAPStorePackage package)
    {
        // No detail callback is passed, so the panel's detail button callback becomes null.
        m_PackageRenderer.SetData(package, OnPurchaseBegin, OnPurchaseEnd);
    }

    private IAPStorePackageBanner FindPackageItem(long groupId)
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            IAPStorePackageBanner t = m_ItemList[i];
            // Catches destroyed banners, since Unity's == null holds for them.
            if (t == null)
                continue;

            IAPStorePackage pkg = t.Package;
            if (groupId == pkg.group.internalId)
                return t;
        }
        return null;
    }

    /// <summary>
    /// Moves the panel by the child's offset from the view center and shifts clipOffset by the same
    /// amount, so the clip region stays put on screen while the content moves. The constrain step
    /// then pulls the content back inside its bounds. Example: a child 120 units right of center
    /// moves the panel's x by -120 and the clip's x by +120.
    /// </summary>
    private void FocusChild(Transform t)
    {
        Vector3[] corners = m_ScrollView.panel.worldCorners;
        Vector3 center = (corners[2] + corners[0]) * 0.5f;
        // Despite the "world" names, both offsets are in the panel's local space.
        Vector3 worldOffset = m_ScrollView.panel.transform.InverseTransformPoint(t.position);
        Vector3 worldCenterOffset = m_ScrollView.panel.transform.InverseTransformPoint(center);

        Vector3 delta = worldOffset - worldCenterOffset;
        m_ScrollView.panel.transform.localPosition -= delta;

        Vector4 clip = m_ScrollView.panel.clipOffset;
        clip.x += delta.x;
        clip.y += delta.y;

        m_ScrollView.panel.clipOffset = clip;
        Bounds b = m_ScrollView.bounds;

        Vector3 constrainOffset = m_ScrollView.panel.CalculateConstrainOffset(b.min, b.max);
        m_ScrollView.MoveRelative(constrainOffset);
    }
}

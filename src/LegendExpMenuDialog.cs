/*
 * Lists every legend from the legend database as a renderer instantiated from a prefab, ordered by
 * level and then power, and shows how many of each potion the player owns. OnShow rebuilds the
 * list and the potion counts. OnClose destroys the renderers it made.
 */
using DB;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LegendExpMenuDialog : Dialog
{
    public GameObject m_HeroPrefab;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public LegendExpUseSlot[] m_UseSlots;


    private List<LegendHeroRenderer> m_LegendList = new List<LegendHeroRenderer>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateLegendList();
        UpdatePotions();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearLegendList();
    }

    void ClearLegendList()
    {
        int count = m_LegendList.Count;
        for (int i = 0; i < count; i++)
        {
            LegendHeroRenderer renderer = m_LegendList[i];
            // Destroy only takes effect at the end of the frame, so the renderer is unparented
            // first and leaves the grid's children at once.
            renderer.transform.parent = null;
            Destroy(renderer.gameObject);
        }

        m_LegendList.Clear();
    }

    void UpdateLegendList()
    {
        // Clearing first stops repeated shows from stacking duplicate renderers.
        ClearLegendList();

        List<LegendData> lstLeg = DBManager.inst.DB_Legend.GetTotalUnderRecruitLegends();
        int cnt = lstLeg.Count;
        for (int i = 0; i < cnt; i++)
        {
            LegendData data = lstLeg[i];
            GameObject heroRoot = GameObject.Instantiate(m_HeroPrefab);
            heroRoot.SetActive(true);
            heroRoot.transform.SetParent(m_Grid.transform, false);
            LegendHeroRenderer renderer = heroRoot.GetComponent<LegendHeroRenderer>();
            renderer.SetData(data);
            m_LegendList.Add(renderer);
        }

        // The grid orders its children with Compare, and the scroll view then jumps back to the
        // start.
        m_Grid.sorting = UIGrid.Sorting.Custom;
        m_Grid.onCustomSort = Compare;
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    /// <summary>
    /// Sorts higher level first, then higher power, e.g. x at level 5 and y at level 3 give 3 - 5 =
    /// -2, so x comes first; full ties return 0.
    /// </summary>
    static int Compare(Transform x, Transform y)
    {
        LegendHeroRenderer rx = x.GetComponent < LegendHeroRenderer > ();
        LegendHeroRenderer ry = y.GetComponent <LegendHeroRenderer > ();

        LegendData dx = rx.GetLegendData();
        LegendData dy = ry.GetLegendData();

        long r = dy.Level - dx.Level;
        if (r != 0)
        {
            return (int)r;
        }

        r = dy.Power - dx.Power;
        if (r != 0)
        {
            return (int)r;
        }

        return 0;
    }

    void UpdatePotions()
    {
        // Slot i shows potion ITEMS[i] with its owned count. The callback is null, so taps do
        // nothing here, and m_UseSlots must not be longer than ITEMS.
        for (int i = 0; i < m_UseSlots.Length; i++)
        {
            LegendExpUseSlot slot = m_UseSlots[i];
            long useCount = ItemBag.Instance.GetItemCount(LegendPotion.ITEMS[i]);
            slot.SetData(ConfigManager.inst.DB_Items.GetItem(LegendPotion.ITEMS[i]), useCount, null);
        }
    }
}

/*
 * Draws a row of pooled star slots. SetCount lays out maxCount slots with the first startCount
 * lit, and skips all work when the lit count is unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Star collection
/// </summary>
public class StarGroup : MonoBehaviour
{
    public GameObject multStars;
    public UILabel count;
    /// <summary>
    /// Starts at -1 so the first SetCount always builds.
    /// </summary>
    private int currentCount = -1;

    private bool init = false;
    public UIGrid grid;
    public StartSlotItem itemPrefab;

    List<GameObject> list = new List<GameObject>();

    int MAX_STAR = 5;

    GameObjectPool pool = new GameObjectPool();

    public void SetCount(int startCount, int maxCount = 5)
    {
        if (!init)
        {
            init = true;
            pool.Initialize(itemPrefab.gameObject, gameObject);
            
        }

        // Only the lit count is compared, so SetCount(2, 3) after SetCount(2, 5) keeps five slots.
        if (currentCount == startCount)
        {
            return;
        }
        MAX_STAR = maxCount;
        Clear();

        currentCount = startCount;
        for (int i = 0; i < MAX_STAR; ++i)
        {
            var item = GetItem();
            item.Show();
            if (i < currentCount)
                item.TakeOn();
        }
        if(grid != null)
            grid.Reposition();
    }

    private List<StartSlotItem> _totals = new List<StartSlotItem>();
    StartSlotItem GetItem()
    {
        GameObject go = pool.AddChild(grid.gameObject);
        go.SetActive(true);
        var item = go.GetComponent<StartSlotItem>();
        _totals.Add(item);
        return item;
    }

    /// <summary>
    /// Returns every slot handed out by GetItem to the pool.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < _totals.Count; ++i)
        {
            pool.Release(_totals[i].gameObject);
        }
        _totals.Clear();
    }
}

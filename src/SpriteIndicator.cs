using UnityEngine;

/// <summary>
/// Base of the small state markers drawn over world-map tiles, pooled like the banners.
/// </summary>
public class SpriteIndicator : MonoBehaviour, IRecycle
{
    public virtual void UpdateUI(TileData tile)
    {
    }

    public void SetSortingLayerID(ISortingLayerCalculator calculator)
    {
        if (calculator == null)
        {
            return;
        }
        int sortingLayerID = calculator.GetSortingLayerID();
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sortingLayerID = sortingLayerID;
        }
    }

    public virtual void OnInitialize()
    {
    }

    public virtual void OnFinalize()
    {
        gameObject.SetActive(true);
    }
}

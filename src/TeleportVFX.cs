/*
 * Each frame, moves a teleport effect onto the sorting layer of its map row while it is inside the
 * PVP map's clip viewport.
 */
using UnityEngine;

public class TeleportVFX : MonoBehaviour
{
    void Update()
    {
        var viewport = PVPSystem.Instance.Map.GetClipViewport();
        // Dividing by the tile map scale converts world position to map space; for example a scale
        // of 0.5 turns (10, 20) into (20, 40).
        float gameScale = 1.0f / GameEngine.Instance.tileMapScale;
        var point = gameScale * this.transform.position;
       // The true argument lets Rect.Contains accept a viewport with negative width or height;
       // effects outside keep their last layer.
       if (viewport.Contains(point, true))
        {
            UpdateVFXSortingOrder(viewport, point.y, 2);
        }
    }

    void UpdateVFXSortingOrder(Rect viewport, float py, float ySize)
    {
        var sortingLayerIndex = PVPTile.CalculateSortingLayerIndex(viewport, py, ySize, PVPMapData.MapData);
        // Only the first RendererSortingLayerIdModifier in the children gets the name, and it
        // applies it to its renderers on its own Update.
        var renderer = gameObject.GetComponentInChildren<RendererSortingLayerIdModifier>();
        if (renderer != null)
        {
            renderer.SortingLayerName = PVPTile.GetSortingLayerName(sortingLayerIndex);
        }
    }
}

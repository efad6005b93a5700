/// <summary>
/// View of a building on a map tile (alliance buildings, wonder, city decoration): it shows the
/// tile's state, resets for reuse and takes the sorting layer of the map.
/// </summary>
public interface IConstructionController
{
    void UpdateUI(TileData tile);

    void Reset();

    void SetSortingLayerID(int sortingLayerID);
}

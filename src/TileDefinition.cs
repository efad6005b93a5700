/// <summary>
/// One entry of a map tileset: the id the terrain files use, the prefab drawn for it and the tile
/// type it stands for.
/// </summary>
public class TileDefinition
{
    public long ID;
    public string PrefabName = string.Empty;
    public TileType TileType = TileType.None;
    /// <summary>
    /// Resources path of the prefab, set by UpdatePrefab from the tileset's prefab folder.
    /// </summary>
    public string PrefabPath = string.Empty;

    public void UpdatePrefab(string prefabPath)
    {
        if (string.IsNullOrEmpty(prefabPath))
        {
            PrefabPath = PrefabName;
        }
        else
        {
            PrefabPath = prefabPath.EndsWith("/") ? prefabPath + PrefabName : prefabPath + "/" + PrefabName;
        }
    }
}

/// <summary>What a SpriteView shows: the model prefab's path.</summary>
public class SpriteViewData
{
    public string mainAsset;
}

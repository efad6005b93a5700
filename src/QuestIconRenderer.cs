/*
 * Draws a quest's icon, count and upgrade arrow. SetData stores the id and rebuilds at once: the
 * present for that id is refreshed, all three icon holders are hidden, and only the one matching
 * its IconType is shown and filled from IconPath. Clear destroys instantiated icon children and
 * releases the built texture, and the texture and prefab paths call it before loading a new icon.
 */
using UnityEngine;

public class QuestIconRenderer : MonoBehaviour
{
    const int MAX_SIZE = 310;

    public UILabel count;
    public UISprite questIconSprite;
    public UITexture questIconUITexture;
    public GameObject questIconGameObject;
    public GameObject arrow;
    public GameObject countContainer;
    GameObject uI2DSpriteIcon;

    long _questId;

    public void SetData(long questId)
    {
        _questId = questId;
        UpdateUI();
    }

    void UpdateUI()
    {
        var dataPresent = Utils.GetBasePresentByID(_questId);
        dataPresent.Refresh();
        count.text = Utils.FormatShortThousandsLong(dataPresent.Count);
        NGUITools.SetActive(countContainer, dataPresent.NeedDisplayCount);

        NGUITools.SetActive(arrow, dataPresent.IsUpgarde);
        NGUITools.SetActive(questIconSprite.gameObject, false);
        NGUITools.SetActive(questIconUITexture.gameObject, false);
        NGUITools.SetActive(questIconGameObject, false);
        switch (dataPresent.IconType)
        {
            case BasePresent.ICON_UISPRITE:
                RefreshUISprite(dataPresent.IconPath);
                break;
            case BasePresent.ICON_UITEXTURE:
                RefreshUITexture(dataPresent.IconPath);
                break;
            case BasePresent.ICON_GAMEOBJECT:
                RefreshGameObject(dataPresent.IconPath);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the child count and indices stay stable
    /// while this loop runs.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < questIconGameObject.transform.childCount; ++i)
        {
            Object.Destroy(questIconGameObject.transform.GetChild(i).gameObject);
        }
        BuilderFactory.Instance.Release(questIconUITexture);
    }

    void RefreshUISprite(string name)
    {
        NGUITools.SetActive(questIconSprite.gameObject, true);
        questIconSprite.spriteName = name;
    }

    void RefreshUITexture(string path)
    {
        Clear();
        NGUITools.SetActive(questIconUITexture.gameObject, true);
        BuilderFactory.Instance.HandyBuild(questIconUITexture, path, null, true);
        
    }

    /// <summary>
    /// Loads the prefab, adds it under questIconGameObject, and shrinks it to fit MAX_SIZE on both
    /// sides while keeping its aspect ratio. If the load fails, the holder is shown with its old
    /// children kept.
    /// </summary>
    void RefreshGameObject(string path)
    {
        GameObject prefabGameObject = AssetManager.Instance.HandyLoad(path) as GameObject;
        NGUITools.SetActive(questIconGameObject, true);
        if (prefabGameObject != null)
        {
            Clear();
            GameObject go = NGUITools.AddChild(questIconGameObject, prefabGameObject);
            go.GetComponent<UI2DSprite>().depth = 3;
            UI2DSprite sprite = go.GetComponent<UI2DSprite>();
            sprite.depth = 4;

            // A 620x400 sprite becomes 310x200. A 200x620 sprite passes this check, then becomes
            // 100x310 below.
            if (sprite.width > MAX_SIZE)
            {
                float ratio = (float)MAX_SIZE / sprite.width;
                sprite.width = MAX_SIZE;
                sprite.height = (int)(sprite.height * ratio);
            }
            if (sprite.height > MAX_SIZE)
            {
                float ratio = (float)MAX_SIZE / sprite.height;
                sprite.height = MAX_SIZE;
                sprite.width = (int)(sprite.width * ratio);
            }
        }
    }
}

/*
 * Shows one icon in one of three forms: an NGUI sprite, a texture built by BuilderFactory, or a
 * prefab instantiated under gameObjectIcon. SetData hides all three forms, stores type and
 * subType, and prefixes the name with a folder path from GetPath. It then passes the name to the
 * matching setter. The prefab setter replaces earlier children and scales the prefab's UI2DSprite
 * down to fit MAX_SIZE. Clear releases the texture built into textureIcon.
 */
using UnityEngine;
using System;

public class ComplexTypeIcon : MonoBehaviour {
	/// <summary>
	/// None matches no switch case, so SetData only hides everything.
	/// </summary>
	public enum ImageType
	{
		None = 0,
		UISprite = 1,
		UITexture = 2,
        GO = 3
	}
	/// <summary>
	/// The subtype matters only in GetPath: Building for GO, and Items or Daily for UITexture.
	/// </summary>
	public enum SubType
	{
		None = 0,
		Items = 1,//图片来源 tutorial,city,speedup,unit
		Daily = 2,//daily_reward
		Building = 3//building
	}
	
	public UISprite normalSprite;
	
	public UITexture textureIcon;
	
	public GameObject gameObjectIcon;
	
	/// <summary>
	/// Not serialized; SetData assigns it, and GetPath reads it.
	/// </summary>
	[NonSerialized]
	public ImageType type = ImageType.None;
	public SubType subType = SubType.None;
	
	/// <summary>
	/// Upper bound, in pixels, for both the width and the height of an instantiated prefab sprite.
	/// </summary>
	public int MAX_SIZE = 310;
	
	//idName,--数据来源
	//imageType --设置类型
	//subType - 从什么文件夹设置 只有图片是才使用
	public void SetData(string name, ImageType type, SubType subType)
	{
		//设置所有图片为disable
		HideAll();
		// Must be assigned before GetPath, which reads these fields rather than taking parameters.
		this.type = type;
		this.subType = subType;
		
		//拼接完整的图片名称
		string _tmpFullName = GetPath();
		// For example, GO with Building and name "x" becomes "Prefab/UI/BuildingPrefab/ui_x".
		// Sprites always get an empty prefix, so the sprite name is used unchanged.
		_tmpFullName = _tmpFullName + name;
		
		switch(type)
		{
		case ImageType.UISprite:
			SetUISprite(_tmpFullName);
			break;
		case ImageType.UITexture:
			SetUITexture(_tmpFullName);
			break;
		case ImageType.GO:
			SetGo(_tmpFullName);
			break;
		}
	}

	private void SetUISprite(string name)
	{
		normalSprite.spriteName = name;
		SetChild(normalSprite, true);
	}
	
	
	private void SetUITexture(string path)
	{
		BuilderFactory.Instance.HandyBuild(textureIcon, path, null);
		SetChild(textureIcon, true);
	}
	
    private void SetGo(string path)
    {
        GameObject prefab = AssetManager.Instance.HandyLoad(path) as GameObject;
        // The holder is shown even when the load yields no GameObject, and in that case its
        // existing children stay.
        NGUITools.SetActive(gameObjectIcon, true);
        if(prefab != null)
        {
            // Clear releases only the texture icon. Earlier prefab children under gameObjectIcon
            // are removed here.
            Clear();
            for (int i = gameObjectIcon.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(gameObjectIcon.transform.GetChild(i).gameObject);
            }
            GameObject icon = NGUITools.AddChild(gameObjectIcon, prefab);
            // The prefab root must carry a UI2DSprite, which is read twice below.
            icon.GetComponent<UI2DSprite>().depth = 3;
            UI2DSprite sprite = icon.GetComponent<UI2DSprite>();
            // Width is checked before height, keeping the aspect ratio. For example, 620x400
            // becomes 310x200, while 400x800 skips the width step and becomes 155x310 because
            // 310/800 = 0.3875.
            if (sprite.width > MAX_SIZE)
            {
                float level = MAX_SIZE / (float)sprite.width;
                sprite.width = MAX_SIZE;
                sprite.height = (int)(sprite.height * level);
            }
            if (sprite.height > MAX_SIZE)
            {
                float level = MAX_SIZE / (float)sprite.height;
                sprite.height = MAX_SIZE;
                sprite.width = (int)(sprite.width * level);
            }

        }
    }
    /// <summary>
    /// Releases only the texture built into textureIcon; the sprite and prefab children are not
    /// touched.
    /// </summary>
    public void Clear()
    {
        if(textureIcon != null)
        {
            BuilderFactory.Instance.Release(textureIcon);
        }
    }
    //获取图片的路径
    private string GetPath()
    {
        // Any other combination, including every UISprite case, yields an empty prefix.
        if(type == ImageType.GO)
        {
            if(subType == SubType.Building)
            {
                return "Prefab/UI/BuildingPrefab/ui_";
            }
            else 
            {
                return string.Empty;
            }
        }
        else if(type == ImageType.UITexture)
        {
            if(subType == SubType.Items)
            {
                return Utils.GetUITextPath();
            }
            else if(subType == SubType.Daily)
            {
                return "Texture/Daily_reward/";
            }
            else 
            {
                return string.Empty;
            }
        }

        return string.Empty;
    }

    //隐藏所有组件
    private void HideAll()
    {
        // gameObjectIcon is checked here, and the two widgets are null-checked inside SetChild.
        if(gameObjectIcon != null)
        {
            NGUITools.SetActive(gameObjectIcon, false);
        }
        SetChild(normalSprite);
        SetChild(textureIcon);
    }

    //开关组件
    private void SetChild(UIWidget ui, bool visable = false)
    {
        // Defaults to false, so calling it with a widget alone hides that widget.
        if(ui != null)
            NGUITools.SetActive(ui.gameObject, visable);
    }

}

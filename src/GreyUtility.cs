/*
 * Switches everything under a GameObject between a grey look and normal. Grey sets NGUI sprites,
 * textures, 2D sprites and SpriteRenderers to the color (0,0,1,1) and turns on the _Grey int of
 * skinned mesh materials. Normal sets them back to white and turns _Grey off. Custom applies a
 * given color the same way but leaves SpriteRenderers untouched.
 */
using UnityEngine;

public class GreyUtility
{
	public static void Grey(GameObject obj)
	{
        // Grey and Custom do nothing when the global shader LOD is 100 or lower, while Normal
        // always runs.
        if (Shader.globalMaximumLOD <= 100)
            return;
        // GetComponentsInChildren includes obj itself but skips inactive children.
        UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites)
			sprite.color = new Color(0,0,1,1);
		UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
		foreach(UITexture tex in textures)
			tex.color = new Color(0,0,1,1);
		UI2DSprite[] sprites2D = obj.GetComponentsInChildren<UI2DSprite>();
		foreach(UI2DSprite sprite in sprites2D)
			sprite.color = new Color(0,0,1,1);

        SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0, len = renderers.Length; i < len; i++)
        {
            renderers[i].color = new Color(0, 0, 1, 1);
        }

		SkinnedMeshRenderer[] skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		// Reading material gives each renderer its own material instance, so the flag is not set
		// on the shared material.
		foreach(SkinnedMeshRenderer sm in skinnedMeshRenderers)
			sm.material.SetInt("_Grey", 1);
	}
	
	public static void Normal(GameObject obj)
	{
		UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
		foreach(UISprite sprite in sprites)
			sprite.color = Color.white;
		UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
		foreach(UITexture tex in textures)
			tex.color = Color.white;
		UI2DSprite[] sprites2D = obj.GetComponentsInChildren<UI2DSprite>();
		foreach(UI2DSprite sprite in sprites2D)
			sprite.color = Color.white;

        SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0, len = renderers.Length; i < len; i++)
        {
            renderers[i].color = Color.white;
        }

        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer sm in skinnedMeshRenderers)
			sm.material.SetInt("_Grey", 0);
	}

    public static void Custom(GameObject obj,Color color)
    {
        if (Shader.globalMaximumLOD <= 100)
            return;
        UISprite[] sprites = obj.GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in sprites)
        {
            sprite.color = color;
        }
        UITexture[] textures = obj.GetComponentsInChildren<UITexture>();
        foreach (UITexture tex in textures)
        {
            tex.color = color;
        }
        UI2DSprite[] sprites2D = obj.GetComponentsInChildren<UI2DSprite>();
        foreach (UI2DSprite sprite in sprites2D)
        {
            sprite.color = color;
        }

        SkinnedMeshRenderer[] skinnedMeshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer sm in skinnedMeshRenderers)
            sm.material.SetInt("_Grey", 1);
    }
}

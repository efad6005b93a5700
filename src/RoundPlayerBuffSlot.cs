/*
 * Holds one 3D buff icon and sets the renderer's texture from the buff's configured icon path.
 */
using UnityEngine;

public class RoundPlayerBuffSlot : MonoBehaviour 
{
    public MeshRenderer m_Icon;
    
    #region Public Methods

    public void SetData(DragonKnightTalentBuffInfo buffInfo)
    {
        // Renderer.material returns this renderer's own material instance, so the texture change
        // affects only this icon.
        m_Icon.material.mainTexture = AssetManager.Instance.HandyLoad(buffInfo.IconPath, null) as Texture;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
    #endregion
}

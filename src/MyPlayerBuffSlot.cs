/*
 * Holds one UI buff icon and loads the icon texture from the buff's configured path.
 */
using UnityEngine;

public class MyPlayerBuffSlot : MonoBehaviour 
{
    public UITexture m_Icon;

    #region Public Methods

    public void SetData(DragonKnightTalentBuffInfo buffInfo)
    {
        m_Icon.mainTexture = AssetManager.Instance.HandyLoad(buffInfo.IconPath, null) as Texture;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
    #endregion
}

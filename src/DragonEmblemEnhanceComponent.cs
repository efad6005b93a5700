/*
 * Renders one emblem's enhancement header from its DragonEmblemComponentData: the name in its
 * quality colour, the icon and quality background, and the current and next level. The textures
 * built in Init are released in Dispose.
 */
using UnityEngine;

public class DragonEmblemEnhanceComponent : ComponentRenderBase {

  public UITexture icon;
  public UITexture background;
  public UILabel emblemName;
  public UILabel levelRequireLabel;
  public UILabel currentLevelLabel;
  public UILabel nextLevelLabel;
  public GameObject nextLevelGameObject;

  public DragonEmblemComponentData componentData;
  public override void Init ()
  {
    componentData = (data as DragonEmblemComponentData);
    long curLevel = componentData.emblemInfo.level;

    // The next-level part is hidden once the manager reports the emblem enhanced to max. The next
    // level is always shown as current plus one, e.g. 4 then 5.
    nextLevelGameObject.SetActive (!DragonEmblemManager.Instance.IsEnhancedToMax(componentData.EmblemID));
    currentLevelLabel.text = curLevel.ToString();
    nextLevelLabel.text = (curLevel + 1).ToString ();
    emblemName.text = componentData.itemInfo.LocName;
    EquipmentManager.Instance.ConfigQualityLabelWithColor (emblemName, componentData.itemInfo.Quality);
    BuilderFactory.Instance.Build (icon, componentData.itemInfo.ImagePath);
    BuilderFactory.Instance.Build (background, componentData.emblemInfo.QualityImagePath);
  }

  public override void Dispose ()
  {
    BuilderFactory.Instance.Release (icon);
    BuilderFactory.Instance.Release (background);
  }
}

/*
 * Fills a grid with one pooled row per benefit of an emblem. Each row pairs the current benefit
 * with the benefit at the same index on the next level. Init returns earlier rows to the pool
 * before spawning new ones, so it can be called again after each level change. Dispose disposes
 * the rows and empties the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DragonEmblemEnhanceBenefits : MonoBehaviour {

  public UIGrid grid;
  public DragonEmblemEnhanceBenefitComponent template;
  private GameObjectPool poolBenefit;
  private List<DragonEmblemEnhanceBenefitComponent> benefitsComponentList = new List<DragonEmblemEnhanceBenefitComponent>();

  public void Init(DragonEmblemInfo emblemInfo) {
    // The pool is created on the first Init and reused by every later call.
    if (poolBenefit == null) {
      poolBenefit = new GameObjectPool();
      poolBenefit.Initialize(template.gameObject, grid.gameObject);
    }
    DragonEmblemInfo nextLevelInfo = ConfigManager.inst.DB_DragonEmblem.GetInfo(emblemInfo.nextLevelID);
    List<Benefits.BenefitValuePair> benefitList = emblemInfo.GetBenefits();
    for (int i = 0; i < benefitsComponentList.Count; i++) {
      DragonEmblemEnhanceBenefitComponent component = benefitsComponentList[i];
      poolBenefit.Release (component.gameObject);
    }
    benefitsComponentList = new List<DragonEmblemEnhanceBenefitComponent>();
    for (int i = 0; i < benefitList.Count; i++) {
      GameObject child = poolBenefit.AddChild(grid.gameObject);
      child.SetActive(true);
      DragonEmblemEnhanceBenefitComponent component = child.GetComponent<DragonEmblemEnhanceBenefitComponent>();
      // When the emblem has no next level, the next-level benefit is passed as null.
      component.FeedData(new DragonEmblemEnhanceBenefitComponentData(i, emblemInfo, benefitList[i],(nextLevelInfo!=null)?nextLevelInfo.GetBenefits()[i]:null));
      benefitsComponentList.Add(component);
    }
    grid.Reposition();
  }

  public void Dispose() {
    if (benefitsComponentList != null) {
      benefitsComponentList.ForEach((obj) => {
        obj.Dispose();
      });
    }
    if (poolBenefit != null) {
      poolBenefit.Clear();
    }
  }


}

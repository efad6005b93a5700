/*
 * Fills a grid with one row per benefit value pair, each row showing the benefit's name, its
 * formatted value and its icon. EquipmentBenefits.Init clears the old rows and clones the template
 * under the grid once per pair. It feeds each clone an EquipmentBenefitComponentData that wraps
 * that pair, then lays out the grid and resets the scroll view a moment later. Dispose releases
 * the icon of every row through that row's component.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipmentBenefitComponent: ComponentRenderBase {
    public UITexture icon;
    public UILabel descriptionLabel;
    public UILabel valueLabel;

    public EquipmentBenefitComponent() {
    }

    /// <summary>
    /// Expects data to be an EquipmentBenefitComponentData; both label texts and the icon path come
    /// from the wrapped pair's property definition.
    /// </summary>
    public override void Init () {
        EquipmentBenefitComponentData componentData = data as EquipmentBenefitComponentData;

        descriptionLabel.text = componentData.element.propertyDefinition.Name;
        valueLabel.text = componentData.element.propertyDefinition.ConvertToDisplayString (componentData.element.value, true, true);
        BuilderFactory.Instance.Build(icon, componentData.element.propertyDefinition.ImagePath, null, true, false, true, string.Empty);
    }

    public override void Dispose () {
        // Releases the texture that Init built for the icon.
        BuilderFactory.Instance.Release(icon);
    }
}

public class EquipmentBenefitComponentData : IComponentData {
    public Benefits.BenefitValuePair element;

    public EquipmentBenefitComponentData(Benefits.BenefitValuePair element) {
        this.element = element;
    }
}

public class EquipmentBenefits : MonoBehaviour {
    public UIGrid grid;
    public UIScrollView scrollView;
    public EquipmentBenefitComponent template;

    /// <summary>
    /// Holds the rows built by the last Init; it stays null until Init runs with non-null benefits.
    /// </summary>
    private List<EquipmentBenefitComponent> benefitsComponentList;

    public void Init (Benefits benefits) {
        // Old rows are cleared before new ones are added, so calling Init again rebuilds the list
        // instead of stacking rows.
        ClearGrid ();
        ClearEquipmentBenefitComponents();
        if (benefits != null) {
            List<Benefits.BenefitValuePair> benefitsPairs = benefits.GetBenefitsPairs (false);
            benefitsComponentList = new List<EquipmentBenefitComponent>();
            for (int i = 0; i < benefitsPairs.Count; i++) {
                // Clones are activated explicitly, so the template itself can be kept hidden.
                GameObject target = NGUITools.AddChild (grid.gameObject, template.gameObject);
                target.SetActive (true);
                EquipmentBenefitComponent targetComp = target.GetComponent<EquipmentBenefitComponent> ();
                targetComp.FeedData (new EquipmentBenefitComponentData (benefitsPairs [i]));
                benefitsComponentList.Add(targetComp);
            }
        }
        // Layout runs even when benefits is null, so an emptied grid is repositioned too.
        grid.repositionNow = true;
        grid.Reposition ();
        if (scrollView != null) {
            // The scroll reset is deferred by 0.01 seconds instead of running right after
            // Reposition.
            Utils.ExecuteInSecs(0.01f, ()=>{
                scrollView.ResetPosition();
            });
        }
    }

    public void Dispose() {
        if (benefitsComponentList != null) {
            benefitsComponentList.ForEach ((EquipmentBenefitComponent obj) => {
                obj.Dispose();
            });
        }
    }

    void ClearEquipmentBenefitComponents(){
        if (benefitsComponentList != null) {
            for (int i = 0; i < benefitsComponentList.Count; i++) {
                NGUITools.SetActive( benefitsComponentList[i].gameObject,false);
                Destroy(benefitsComponentList[i]);
            }
        }
    }
    void ClearGrid() {
        UIUtils.CleanGrid (grid);
    }
}

/*
 * Draws one unit card: the state objects for unlocked, locked and highlighted cards, a training
 * marker, a portrait, the localized name and the tier as Roman numerals. UpdateUI must run first
 * because it stores the unit that HighLight, UnHighLight and the Unit property read, and the
 * callback that OnClick passes the card to. Lock state is read from BarracksManager on each call,
 * so highlight calls reflect unlocks made since the last UpdateUI.
 */
using UnityEngine;
using System;
using UI;
using DataBuilder = BuilderFactory;

public class UnitRender : MonoBehaviour
{
    //state
    public GameObject highLight_normal;

    public GameObject highLight_locked;

    public GameObject normal;

    public GameObject locked;
    
    //icon
    public UISprite unitTrainningSprite;

    public UISprite trapTrainningSprite;

    public UITexture portraitTexture;

    //text
    public UILabel nameLabel;

    public UILabel levelLabel;

    public Action<UnitRender> OnUnitRenderClick;

    private Unit_StatisticsInfo unit;

    private UISprite trainningIcon;

    public long InternalID;

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void UpdateUI(Unit_StatisticsInfo unit, long buildingID, Action<UnitRender> OnUnitRenderClick, UIScrollView scrollView)
    {
        this.unit = unit;

        this.OnUnitRenderClick = OnUnitRenderClick;

        unitTrainningSprite.gameObject.SetActive(false);

        trapTrainningSprite.gameObject.SetActive(false);

        // Fortress units mark training with the trap sprite; units from every other building use
        // the unit sprite.
        if (unit.FromBuildingType == "fortress")
        {
            trainningIcon = trapTrainningSprite;
        }
        else
        {
            trainningIcon = unitTrainningSprite;
        }

        // Clears all four state objects so that only the one chosen below is active.
        HideAllState();

        if (BarracksManager.Instance.IsUnitUnlocked(unit.internalId))
        {
            normal.SetActive(true);

            GreyUtility.Normal(locked);

			GreyUtility.Normal(portraitTexture.gameObject);

            // The training marker shows only if this building is training this very unit, compared
            // by internal id.
            Unit_StatisticsInfo currentTrainningUnit = BarracksManager.Instance.GetCurrentTrainningUnit(buildingID);

            if (currentTrainningUnit != null && currentTrainningUnit.internalId == unit.internalId)
            {
                trainningIcon.gameObject.SetActive(true);
            }
            else
            {
                trainningIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            locked.SetActive(true);

            GreyUtility.Grey(locked);

			GreyUtility.Grey(portraitTexture.gameObject);
        }

        // Every label under the card, inactive ones included, gets the unit name; nameLabel is set
        // again below.
        UILabel[] labels = this.GetComponentsInChildren<UILabel>(true);

        foreach (UILabel label in labels)
        {
            label.text = I2.Loc.ScriptLocalization.Get(unit.Troop_Name_LOC_ID, true);
        }

        // Barracks, range and stables portraits go through Utils.SetPortrait; units from other
        // buildings have the texture built by the builder factory from the same path.
        if (unit.FromBuildingType == "range" || unit.FromBuildingType == "stables" || unit.FromBuildingType == "barracks")
        {
            Utils.SetPortrait(this.portraitTexture, "Texture/Unit/portrait_unit_" + unit.ID);
        }
        else
        {
			DataBuilder.Instance.HandyBuild(portraitTexture, "Texture/Unit/portrait_unit_" + unit.ID, null, true, false, string.Empty);
        }

        nameLabel.text = I2.Loc.ScriptLocalization.Get(unit.Troop_Name_LOC_ID, true);

        levelLabel.text = Utils.GetRomaNumeralsBelowTen(unit.Troop_Tier);

        InternalID = unit.internalId;

        // The scroll view is stored as given, so cards in the upgrade dialog, which passes null,
        // get none.
        GetComponent<UIDragScrollView>().scrollView = scrollView;
    }

    private void HideAllState()
    {
        highLight_normal.SetActive(false);

        highLight_locked.SetActive(false);

        normal.SetActive(false);
        
        locked.SetActive(false);
    }

    /// <summary>
    /// The highlight follows the current lock state, choosing the locked or the normal highlight.
    /// </summary>
    public void HighLight()
    {
        HideAllState();

        if (BarracksManager.Instance.IsUnitUnlocked(unit.internalId))
        {
            highLight_normal.SetActive(true);
        }
        else
        {
            highLight_locked.SetActive(true);
        }
    }

    public void UnHighLight()
    {
        HideAllState();
        
        if (BarracksManager.Instance.IsUnitUnlocked(unit.internalId))
        {
            normal.SetActive(true);
        }
        else
        {
            locked.SetActive(true);
        }
    }

    public Unit_StatisticsInfo Unit
    {
        get
        {
            return unit;
        }
    }

    /// <summary>
    /// Does nothing when UpdateUI was given no click callback, as the upgrade dialog does.
    /// </summary>
    public void OnClick()
    {
        if (OnUnitRenderClick != null)
        {
            OnUnitRenderClick(this);
        }
    }
}

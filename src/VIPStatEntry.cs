/*
 * Formats one effect into the amount and name labels according to the format of its property.
 */
using UnityEngine;

public class VIPStatEntry : MonoBehaviour {

	public UILabel statBonusAmount;
	public UILabel statBonusName;

	public UILabel rightSideStatBonusAmount;

	public void SetData(Effect effect)
	{
		float Modifier = effect.Modifier;
		// An effect without a property shows only its name.
		if (effect.Property == null) {
			statBonusAmount.text = string.Empty;
			statBonusName.text = effect.Name;
			rightSideStatBonusAmount.gameObject.SetActive(false);
			return;
		}
		switch (effect.Property.Format) {
			case PropertyDefinition.FormatType.Boolean: {
				// The modifier is truncated to int first, so 0.7 shows "False" and 1 shows "True".
				statBonusAmount.text = ((int)Modifier != 0).ToString();
				statBonusName.text = effect.Name;
				rightSideStatBonusAmount.gameObject.SetActive(false);
				break;
			}
			
		    case PropertyDefinition.FormatType.Integer: {
				statBonusAmount.text = "+" + ((int)Modifier).ToString();
				statBonusName.text = effect.Name;
				rightSideStatBonusAmount.gameObject.SetActive(false);
				break;
			}
			
		    case PropertyDefinition.FormatType.Percent: {
				// The fraction is scaled and truncated, so 0.25 shows "+25%" and 0.129 shows
				// "+12%".
				statBonusAmount.text = "+" + ((int)(Modifier * 100)).ToString() + "%";
				statBonusName.text = effect.Name;
				rightSideStatBonusAmount.gameObject.SetActive(false);
				break;
			}
		    // For seconds, the value goes to the right-side label, which this branch does not
		    // activate. Formats not listed leave every label unchanged.
		    case PropertyDefinition.FormatType.Seconds: {
			    statBonusAmount.text = string.Empty;
			    rightSideStatBonusAmount.text = ((int)Modifier).ToString();
			    statBonusName.text = effect.Name;
			    break;
		    }
		}
	}
}

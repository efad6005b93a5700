/*
 * Shows one title benefit as a property name and a signed percentage. It is green for a title type
 * of zero or below and red for any other type. SetData stores the three values and redraws at
 * once.
 */
using UnityEngine;

public class KingdomTitleBenefitSlotRenderer : MonoBehaviour
{
    public UILabel benefitDescription;
    public UILabel benefitPercentage;

    private int titleType;
    private string benefitKey;
    private float benefitValue;


    public void SetData(int titleType, string benefitKey, float benefitValue)
    {
        this.titleType = titleType;
        this.benefitKey = benefitKey;
        this.benefitValue = benefitValue;

        UpdateUI();
    }

    private void UpdateUI()
    {
        int intPropertyID = 0;
        // A key that does not parse leaves the ID at 0, so property 0 is looked up. When the
        // lookup gives null, the description keeps its previous text.
        int.TryParse(benefitKey, out intPropertyID);
        PropertyDefinition pd = ConfigManager.inst.DB_Properties [intPropertyID];
        if (pd != null) {
            benefitDescription.text = pd.Name;
        }

        if (titleType <= 0) {
            benefitPercentage.color = Color.green;
            benefitDescription.color = Color.green;
            // The value is a fraction: 0.15 shows as +15%, and -0.1 shows as -10%, because only
            // values above zero get a plus sign.
            benefitPercentage.text = string.Format ("{0}{1}{2}", benefitValue > 0 ? "+" : string.Empty, benefitValue * 100f, "%");
        } else {
            benefitPercentage.color = Color.red;
            benefitDescription.color = Color.red;
            benefitPercentage.text = string.Format ("{0}{1}{2}", benefitValue > 0 ? "+" : string.Empty, benefitValue * 100f, "%");
        }
    }
}

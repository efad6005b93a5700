using UnityEngine;

/// <summary>One VIP bonus line: its name and amount, bright while the bonus is active.</summary>
public class VIPEntryRender : MonoBehaviour
{
    public UILabel nameLabel;
    public UILabel valueLabel;
    public Color brightColor = Color.white;
    public Color dimColor = Color.gray;

    public void Init(Effect effect, bool bright)
    {
        if (nameLabel != null)
        {
            nameLabel.text = effect.Name;
            nameLabel.color = bright ? brightColor : dimColor;
        }
        if (valueLabel != null)
        {
            valueLabel.text = effect.FormattedModifier;
            valueLabel.color = bright ? brightColor : dimColor;
        }
    }
}

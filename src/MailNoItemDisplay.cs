using UnityEngine;

/// <summary>The "no mail" notice shown over an empty mail tab.</summary>
public class MailNoItemDisplay : MonoBehaviour
{
    public UILabel tipLabel;

    public void Show(MailCategory category)
    {
        gameObject.SetActive(true);
        if (tipLabel != null)
            tipLabel.text = Utils.XLAT("mail_no_mail_" + category.ToString().ToLowerInvariant());
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

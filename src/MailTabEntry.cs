/*
 * Shows or hides a mail tab's count badge: it is hidden below one, and counts above 99 show as
 * "99+".
 */
using UnityEngine;
using Unity.Linq;

public class MailTabEntry : MonoBehaviour
{
    public MailCategory type;

    public UILabel countLabel;

    public void UpdateUI(long count)
    {
        if (count < 1)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            countLabel.text = count > 99 ? "99+" : count.ToString();
        }
    }
}

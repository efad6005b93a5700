/*
 * Fills one kingdom row with its number, name and king. It flags the player's own kingdom. Clear
 * empties the row and destroys its object, so a cleared renderer can't be used again.
 */
using UnityEngine;

/// <summary>
/// One kingdom row of the throne invasion popup: kingdom number and name, and its king.
/// </summary>
public class KingdomItemRenderer : MonoBehaviour
{
    public UILabel kingdomLabel;
    public UILabel kingLabel;
    public GameObject myKingdomFlag;

    private KingdomWarActivityData.KingdomInfo _info;

    public void SetData(KingdomWarActivityData.KingdomInfo info)
    {
        _info = info;
        if (info == null)
            return;
        if (kingdomLabel != null)
        {
            // A kingdom without a name falls back to a localized word. For example, kingdom 12
            // shows as "#12 " followed by that word.
            string name = string.IsNullOrEmpty(info.name) ? Utils.XLAT("id_kingdom") : info.name;
            kingdomLabel.text = string.Format("#{0} {1}", info.worldId, name);
        }
        if (kingLabel != null)
        {
            if (string.IsNullOrEmpty(info.kingName))
                kingLabel.text = string.Empty;
            else if (string.IsNullOrEmpty(info.kingAllianceAcronym))
                kingLabel.text = info.kingName;
            else
                kingLabel.text = string.Format("({0}){1}", info.kingAllianceAcronym, info.kingName);
        }
        if (myKingdomFlag != null)
            myKingdomFlag.SetActive(PlayerData.inst.userData.world_id == info.worldId);
    }

    public void Clear()
    {
        _info = null;
        if (kingdomLabel != null)
            kingdomLabel.text = string.Empty;
        if (kingLabel != null)
            kingLabel.text = string.Empty;
        gameObject.SetActive(false);
        Object.Destroy(gameObject);
    }
}

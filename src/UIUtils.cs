/*
 * Static NGUI helpers: one formats a resource requirement label against the player's current city,
 * and the other two destroy every child of a grid or table.
 */
using UnityEngine;
using Strings;
using DB;
using CityResourceInfo = DB.CityResourceInfo;

public class UIUtils
{
    /// <summary>
    /// Writes "have/need", in red when short, and returns true when there is enough. For example,
    /// having 1200 against a need of 1500 gives a red amount and false.
    /// </summary>
    public static bool FormatResourceRequireLabel(UILabel label, double need, CityResourceInfo.ResourceType resourceType)
    {

        CityData cityData = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        // The current amount is truncated to a whole number before it is compared and shown.
        var theRes = (long)cityData.resources.GetCurrentResource(resourceType);
        if (need > theRes)
        {
            // [ff0000]...[-] is NGUI colour markup; need is cast to int only for formatting.
            label.text = "[ff0000]" + Utils.FormatShortThousandsLong(theRes) + "[-]/" + Utils.FormatShortThousands((int)need);
        }
        else
        {
            label.text = Utils.FormatShortThousandsLong(theRes) + "/" + Utils.FormatShortThousands((int)need);
        }

        return need <= theRes;
    }

    public static void CleanGrid(UIGrid parent)
    {
        foreach (Transform trans in parent.GetChildList())
        {
            trans.gameObject.SetActive(false);
            // Detaching first removes the child from its parent at once, because Destroy only
            // takes effect at the end of the frame.
            trans.transform.parent = null;
            UnityEngine.GameObject.Destroy(trans.gameObject);
        }
    }

    /// <summary>
    /// Same as CleanGrid, but for the children of a UITable.
    /// </summary>
    public static void ClearTable(UITable parent)
    {
        foreach (Transform trans in parent.GetChildList())
        {
            trans.gameObject.SetActive(false);
            trans.transform.parent = null;
            UnityEngine.GameObject.Destroy(trans.gameObject);
        }
    }
}

/*
 * Shows who holds a wonder or tower: a tower or wonder marker, an optional colony kingdom line
 * built from extra data, a king-or-occupy label for wonders, and the occupier's alliance, portrait
 * and name. Missing occupier data hides the whole content block.
 */
using System.Collections;
using Datas;
using UnityEngine;
using I2.Loc;
public class WonderOccupyDetail : MonoBehaviour
{
    public AllianceSymbol symbol;
    public UILabel allianceName;
    public UITexture icon;
    public UILabel userName;

    public GameObject tower;
    public GameObject wonder;

    public GameObject content;

    public UILabel kingLabel;
    public UILabel occupyLabel;
    public UILabel kingdomName;
    public UILabel kingdomDesc;

    /// <summary>
    /// extraData is read only when it is a Hashtable, for its colony_kingdom and colony_kingdom_id
    /// keys.
    /// </summary>
    public void SetData(StateUIBaseData data, object extraData)
    {
        NGUITools.SetActive(tower, data.Type == StateUIBaseData.DataType.Tower);
        NGUITools.SetActive(wonder, data.Type == StateUIBaseData.DataType.Avalon);

        // The kingdom labels are optional in the prefab; both are hidden first and shown only when
        // a line could be built.
        if(kingdomName != null)
        {
            NGUITools.SetActive(kingdomName.gameObject, false);
            NGUITools.SetActive(kingdomDesc.gameObject, false);

            if (extraData != null)
            {
                Hashtable hash = extraData as Hashtable;
                string kingdomTypeStr = string.Empty;
                string kingdomIdStr = string.Empty;
                string finalStr = string.Empty;

                if (hash != null && hash.ContainsKey("colony_kingdom") && hash["colony_kingdom"]!=null)
                {
                    kingdomTypeStr = hash["colony_kingdom"].ToString();
                }

                if (hash != null && hash.ContainsKey("colony_kingdom_id") && hash["colony_kingdom_id"]!=null)
                {
                    kingdomIdStr = hash["colony_kingdom_id"].ToString();
                }

                // A type string gives "type #id", and an id alone gives the localized kingdom
                // word, so id 12 becomes that word followed by "#12". With neither value, both
                // labels stay hidden.
                if (!string.IsNullOrEmpty(kingdomTypeStr))
                {
                    finalStr = string.Format("{0} #{1}", kingdomTypeStr, kingdomIdStr);
                }
                else if (!string.IsNullOrEmpty(kingdomIdStr))
                {
                    finalStr = string.Format("{0} #{1}", Utils.XLAT("id_kingdom"), kingdomIdStr);
                }

                if (!string.IsNullOrEmpty(finalStr))
                {
                    NGUITools.SetActive(kingdomName.gameObject, true);
                    NGUITools.SetActive(kingdomDesc.gameObject, true);

                    kingdomName.text = finalStr;
                    kingdomDesc.text = ScriptLocalization.Get("throne_invasion_enemy_occupation_kingdom");
                }
            }
        }

        // For a wonder, the "protected" state shows the king label and any other state shows the
        // occupy label. Towers leave both labels as they are.
        if (data.Type == StateUIBaseData.DataType.Avalon)
        {
            DB.WonderData wonderData = data.Data as DB.WonderData;

            if (wonderData.State == "protected")
            {
                NGUITools.SetActive(kingLabel.gameObject, true);
                NGUITools.SetActive(occupyLabel.gameObject, false);

            }
            else
            {
                NGUITools.SetActive(kingLabel.gameObject, false);
                NGUITools.SetActive(occupyLabel.gameObject, true);
            }
        }


        // With no occupier the content is hidden. The symbol and alliance objects are hidden for a
        // player without an alliance and shown for a player in one.
        if(data.Occupyer == null)
        {
            NGUITools.SetActive(content, false);
            return;
        }

        NGUITools.SetActive(content, true);

        if (!data.Occupyer.IsJoinAlliance)
        {
            NGUITools.SetActive(symbol.gameObject, false);
            NGUITools.SetActive(allianceName.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(symbol.gameObject, true);
            NGUITools.SetActive(allianceName.gameObject, true);
            symbol.SetSymbols(data.Occupyer.Symbol);
            allianceName.text = data.Occupyer.AllianceName;
        }

        // The portrait comes from the occupier's portrait path and custom icon, and is then framed
        // by the lord-title avatar.
        CustomIconLoader.Instance.requestCustomIcon(icon, DB.UserData.GetPortraitIconPath(data.Occupyer.Portrait), data.Occupyer.Icon);
        LordTitlePayload.Instance.ApplyUserAvator(icon,data.Occupyer.LordTitleId,2);
        userName.text = data.Occupyer.UserName;

    }


    /// <summary>
    /// Releases the portrait texture loaded by SetData.
    /// </summary>
    public void Clear()
    {
        BuilderFactory.Instance.Release(icon);
    }
}

/*
 * Fills one Icon with a member's portrait path, icon and title, plus four text lines: name, site,
 * starting troops and troops killed.
 */
using UnityEngine;

public class MemberInfoItem : MonoBehaviour
{
    public Icon icon;
    public void SeedData(MemberDetail d)
    {
        icon.SetData("Texture/Hero/Portrait_Icon/player_portrait_icon_" + d.portrait, d.icon, 
            d.lord_title, new string[] { d.fullname, d.site, d.start_troops.ToString(), d.kill_troops.ToString()});
    }
}

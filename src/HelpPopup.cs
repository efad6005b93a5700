/*
 * Shows one help entry from the help config. It looks the entry up by string id, or by internalId
 * when id is empty. For string ids the localized description is split into chunks of about 2000
 * characters. Each chunk goes into its own clone of the description label inside the table, with
 * web addresses made into links, and the original label is hidden. For numeric ids the text goes
 * straight into the description label, and a later pass in OnShow marks links there. OnOpenURL
 * opens the link under the last tap.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UI;

public class HelpPopup : Popup
{
    [SerializeField]
    private Panel panel;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Without a Parameter nothing is loaded. The link pass and the scroll reset below still
        // run on whatever the label already holds.
        var param = orgParam as Parameter;
        if (param != null)
        {
            // workaround, must restore label property first, or else the constraint for label feature may descrease
            if (param.id == "help_service_announcement"
                || param.id == "help_secret_announcement")
            {
                this.panel.description.effectStyle = UILabel.Effect.None;
            }

            if (!string.IsNullOrEmpty(param.id))
            {
                var item = ConfigManager.inst.DB_Help.GetData(param.id);
                if (item != null)
                {
                    panel.title.text = Utils.XLAT(item.title);
                    string description;
                    // With descParam set, description is used as a localization key whose
                    // placeholders are filled from descParam. Otherwise it is translated with
                    // XLAT.
                    if (param.descParam == null)
                    {
                        description = Utils.XLAT(item.description);
                    }
                    else
                    {
                        description = I2.Loc.ScriptLocalization.GetWithPara(item.description, param.descParam);
                    }

                    // 将description字符串按照行分割，每一行作为一个字符串
                    UIUtils.ClearTable(panel.table);
                    // Each line is appended with its newline restored. A chunk is closed once its
                    // length passes 2000, so chunks end on line boundaries and can run over by up
                    // to one line. For example, lines of 1500 and 800 characters make one 2302
                    // character chunk. The remainder, possibly empty, is always added as a last
                    // chunk.
                    string[] lines = description.Split('\n');
                    List<string> tobebeanOut = new List<string>();
                    StringBuilder beanMagicSubString = new StringBuilder();
                    foreach (string line in lines)
                    {
                        beanMagicSubString.Append(line).Append('\n');
                        if (beanMagicSubString.Length > 2000)
                        {
                            tobebeanOut.Add(beanMagicSubString.ToString());
                            beanMagicSubString = new StringBuilder();
                        }
                    }
                    tobebeanOut.Add(beanMagicSubString.ToString());
                    foreach(string str in tobebeanOut)
                    {
                        // Each chunk gets a clone of the description label under the table. The
                        // template itself is hidden afterwards so it does not show as an extra
                        // row.
                        GameObject newobj = NGUITools.AddChild(this.panel.table.gameObject, this.panel.description.gameObject);
                        NGUITools.SetActive(newobj, true);
                        newobj.GetComponent<UILabel>().text = MarkUrls(str);
                        
                    }
                    NGUITools.SetActive(this.panel.description.gameObject, false);
                    panel.table.Reposition();
                }
            }
            else
            {
                var item = ConfigManager.inst.DB_Help.GetData(param.internalId);
                if (item != null)
                {
                    panel.title.text = Utils.XLAT(item.title);
                    if (param.descParam == null)
                    {
                        panel.description.text = Utils.XLAT(item.description);
                    }
                    else
                    {
                        panel.description.text = I2.Loc.ScriptLocalization.GetWithPara(item.description, param.descParam);
                    }
                }
            }
        }

        // Matches http, https or ftp addresses with a dotted host and an optional path that ends
        // on a non-punctuation character. On the string id path the description label was hidden
        // and its text left unchanged, so this pass mainly affects the internalId path.
        string pattern = @"(http|ftp|https)://([\w_-]+(?:(?:\.[\w_-]+)+))([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?";
        var description1 = panel.description.text;
        var reg = new Regex(pattern, RegexOptions.IgnoreCase);
        var m = reg.Match(description1);
        if (m.Success)
        {
            var groups = m.Groups;
            if (groups.Count > 0)
            {
                description1 = reg.Replace(description1, match => "[url=" + match.Value + "][u]" + match.Value + "[/u][/url]");
                panel.description.text = description1;
            }
        }

        panel.scrollView.ResetPosition();
    }

    public void OnOpenURL()
    {
        // Prefers the label under the last UI hit, which can be any chunk clone, and falls back to
        // the description label. Nothing opens when no url tag lies at the hit point.
        UILabel label = UICamera.lastHit.collider != null ? UICamera.lastHit.collider.GetComponent<UILabel>() : null;
        if (label == null)
        {
            label = panel.description;
        }
        string url = label.GetUrlAtPosition(UICamera.lastHit.point);
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Wraps every match in a url tag with underline, so the full address is both the link target
    /// and the visible underlined text.
    /// </summary>
    private static string MarkUrls(string text)
    {
        string pattern = @"(http|ftp|https)://([\w_-]+(?:(?:\.[\w_-]+)+))([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?";
        return Regex.Replace(text, pattern, match => "[url=" + match.Value + "][u]" + match.Value + "[/u][/url]", RegexOptions.IgnoreCase);
    }

    public class Parameter : PopupParameter
    {
        /// <summary>
        /// The first eighteen names all share one key, so they open the same help entry.
        /// </summary>
        public struct Description
        {
            public const string DragonSkill = "help_dragon_skill";
            public const string DragonAssignSkills = "help_dragon_skill";
            public const string WishingWell = "help_dragon_skill";
            public const string DailyRewards = "help_dragon_skill";
            public const string Hospital = "help_dragon_skill";
            public const string VIP = "help_dragon_skill";
            public const string AllianceStore = "help_dragon_skill";
            public const string AllianceStoreItemList = "help_dragon_skill";
            public const string LimitIntegralEvents1 = "help_dragon_skill";
            public const string LimitIntegralEvents2 = "help_dragon_skill";
            public const string LimitIntegralEvents3 = "help_dragon_skill";
            public const string BuildingInfoBouns = "help_dragon_skill";
            public const string AllianceOverview = "help_dragon_skill";
            public const string AllianceTech = "help_dragon_skill";
            public const string AlianceHelp = "help_dragon_skill";
            public const string AlianceReinforce = "help_dragon_skill";
            public const string AllianceWarRally = "help_dragon_skill";
            public const string AllianceTrading = "help_dragon_skill";
            public const string EquipmentSetEnhancement = "help_equipment_set_enhancement";
            public const string ServiceAnnouncement = "help_service_announcement";
            public const string SecretAnnouncement  = "help_secret_announcement";
        }
        /// <summary>
        /// Empty by default, which makes OnShow look the entry up by internalId unless a caller
        /// sets id.
        /// </summary>
        public string id = string.Empty;
        public long internalId;
        public Dictionary<string, string> descParam;
    }

    [System.Serializable]
    protected class Panel
    {
        public UILabel title;
        public UILabel description;
        public UIScrollView scrollView;
        public UITable table;
    }
}

/*
 * Shows a titled legal text whose title and body arrive as localization keys and are translated
 * with Utils.XLAT. The body is split into chunks, and each chunk gets its own clone of descLabel
 * under table, which is cleared first and repositioned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TermsOfServiceDialog : UI.Dialog
{
    public const string Dialog_Type = "Community/TermsOfServiceDialog";

    public class Parameter : DialogParameter
    {
        public string title;
        public string description;
    }

    public UILabel titleLabel;
    public UILabel descLabel;
    public UITable table;

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        UpdateUI(orgParam as Parameter);
    }

    void UpdateUI(Parameter param)
    {
        // Without a Parameter the previous content stays; an empty title leaves the label's
        // current text.
        if (param == null)
        {
            return;
        }

        if (param.title != null && param.title.Length > 0)
        {
            titleLabel.text = Utils.XLAT(param.title);
        }

        UIUtils.ClearTable(table);
        // descLabel serves only as a template and stays hidden, while its clones display the text.
        NGUITools.SetActive(descLabel.gameObject, false);
        if (param.description != null && param.description.Length > 0)
        {
            var text = Utils.XLAT(param.description);
            var lines = text.Split('\n');

            // divide the text into parts, starting a new part once the current one exceeds 2000 chars.
            var parts = new List<string>();
            var buffer = new StringBuilder();
            foreach (var line in lines)
            {
                buffer.Append(line).Append('\n');
                // A chunk is flushed only after it passes 2000 characters, so it can exceed that
                // by up to one line. With 900-character lines, 901 characters each including the
                // newline, the flush happens after the third line at 2703. The final add keeps the
                // remainder, which is empty when the last line caused a flush.
                if (buffer.Length > 2000)
                {
                    parts.Add(buffer.ToString());
                    buffer = new StringBuilder();
                }
            }
            parts.Add(buffer.ToString());

            foreach (var part in parts)
            {
                var popDescLabel = NGUITools.AddChild(table.gameObject, descLabel.gameObject);
                NGUITools.SetActive(popDescLabel, true);
                popDescLabel.GetComponent<UILabel>().text = part;
            }

            table.Reposition();
        }
    }
}

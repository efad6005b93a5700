/*
 * Makes map coordinates in a UILabel clickable. ProcessCoordinate replaces each digits:digits
 * match with spaces and lays a copy of a template label over that gap, under a child widget named
 * CoordinateParent that Reset removes. To know where each gap lands, it re-wraps the text itself,
 * measuring glyphs with NGUIText and inserting line breaks.
 */
using UnityEngine;

using System.Text.RegularExpressions;
using System.Text;
//后处理
public class UILabelPostProcess {

    public UILabelPostProcess()
    {
    }

    /// <summary>
    /// 处理text中的坐标,如1500:1300,这样的文字会变成一个可点击的组件
    /// </summary>
    /// <param name="uiLabel"></param>
    public static void ProcessCoordinate(UILabel uiLabel,GameObject template)
    {
        // The old container is removed first, so repeated calls do not stack copies. On a label
        // already processed, no coordinate remains, so only this removal happens.
        Reset(uiLabel);
        string pattern = @"\d{1,4}:\d{1,4}";
        MatchCollection matches = Regex.Matches(uiLabel.text, pattern);
        if (template == null || matches.Count < 1)
            return;

        UIWidget coordinateContainer = NGUITools.AddWidget<UIWidget>(uiLabel.gameObject);
        coordinateContainer.depth = uiLabel.depth + 1;
        coordinateContainer.name = "CoordinateParent";

        // Left alignment and a top-left pivot make the offsets, which are measured from the
        // label's top-left corner, line up with where the text is drawn.
        uiLabel.alignment = NGUIText.Alignment.Left;
        uiLabel.pivot = UIWidget.Pivot.TopLeft;


        int fontSize = uiLabel.fontSize;
        float maxWidth = uiLabel.width ;
        float lineHeight = uiLabel.fontSize + uiLabel.effectiveSpacingY;
        float spacingX = uiLabel.effectiveSpacingX;
        string labelText = uiLabel.text;
        // UpdateNGUIText loads this label's font settings into NGUIText so GetGlyphWidth measures
        // with them.
        uiLabel.UpdateNGUIText();

        System.Text.StringBuilder sb = new StringBuilder();

        //预先计算位置
        int lineNum = 0;
        // posXOffset is the width left on the current line; it is reset to maxWidth after each
        // line break.
        float posXOffset = maxWidth;

        Match matchRegex = matches[0];
        float emptySpaceWidth = NGUIText.GetGlyphWidth(' ', 0) + spacingX;

        for (int i = 0; i< labelText.Length; i++)
        {
            if (matchRegex != null && matchRegex.Index == i)
            {
                int placeholderNum = CalcuNumOfPlaceholder(matchRegex.Value, spacingX);
                if (posXOffset - emptySpaceWidth * placeholderNum < 0 )
                {
                    sb.Append('\n');
                    ++lineNum;
                    posXOffset = maxWidth; 
                }

                AddCoordinate(matchRegex.Value,
                    maxWidth - posXOffset,
                    -(lineNum + 0.5f) * lineHeight,
                    coordinateContainer.gameObject,
                    template);

                //添加占位符
                uiLabel.UpdateNGUIText();
                posXOffset -= emptySpaceWidth * placeholderNum;

                sb.Append(' ', placeholderNum); //填充为空格

                // Skips the rest of the match, since the loop's own increment moves past its last
                // character.
                i += matchRegex.Length - 1;
                matchRegex = matchRegex.NextMatch();
            }

            else
            {
                char ch = labelText[i];
                if (ch == '\n')
                {
                    ++lineNum;
                    posXOffset = maxWidth;
                    sb.Append(ch);
                    continue;
                }
                float glyphWidth = NGUIText.GetGlyphWidth(ch, 0) + spacingX;
                //某些emoji字符的宽度总是为0
                glyphWidth = glyphWidth > 0 ? glyphWidth : fontSize;
                // A character that does not fit the remaining width gets a line break inserted
                // before it.
                if (posXOffset - glyphWidth < 0)
                {
                    sb.Append('\n');
                    ++lineNum;
                    posXOffset = maxWidth; 
                }
                sb.Append(ch);
                posXOffset -= glyphWidth;
            }
               
        }

        uiLabel.text = sb.ToString();
    }

    public static void Reset(UILabel uiLabel)
    {
        Transform coordinate = uiLabel.transform.FindChild("CoordinateParent");
        if (coordinate != null)
        {
            NGUITools.Destroy(coordinate.gameObject);
        }
    }


    public static bool IsMatch(string text)
    {
        string pattern = @"\d{1,4}:\d{1,4}";
        foreach (Match match in Regex.Matches(text, pattern))
        {
            Debug.Log(string.Format("'{0}' found at index {1}.", match.Value, match.Index));
        }
        return true;
    }

    private static void AddCoordinate(string text, float x, float y, GameObject parent,
        GameObject template)
    {
        // The template must carry a UILabel, which receives the coordinate text.
        GameObject coordinate = NGUITools.AddChild(parent, template);

        coordinate.SetActive(true);
        coordinate.transform.localPosition = new Vector3(x, y, 0);

        UILabel label = coordinate.GetComponent<UILabel>();
        label.text = text;
    }

    private static int CalcuNumOfPlaceholder(string text, float spaceingX)
    {
        float textWidth = 0;
        for (int i = 0; i < text.Length; i++)
        {
            textWidth += NGUIText.GetGlyphWidth(text[i], 0) + spaceingX;
        }
        float placeHolderWidth = NGUIText.GetGlyphWidth(' ', 0) + spaceingX;
        // Example: a coordinate 50 units wide with 5 unit spaces needs 10 spaces; if a space
        // measures 0 or less, 4 is used.
        int placeholderCount = placeHolderWidth > 0 ? Mathf.CeilToInt(textWidth / placeHolderWidth) : 4;  //固定值4.
        return placeholderCount;
    }
}

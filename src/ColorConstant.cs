/*
 * Holds fixed UI colors parsed from hex strings. FormatWithColor wraps text in an NGUI color tag
 * pair, with the encoded color in brackets before it and [-] after it, so a label shows that text
 * in that color.
 */
using UnityEngine;

public static class ColorConstant
{
    public static readonly Color Red = NGUIText.ParseColor("fb1506");
    public static readonly Color Green = NGUIText.ParseColor("43e024");
    public static readonly Color Yellow = NGUIText.ParseColor("f4b52d");
    public static readonly Color White = NGUIText.ParseColor("cfcfcf");
    public static readonly Color Grey = NGUIText.ParseColor("787878");
    public static readonly Color Khaki = NGUIText.ParseColor("C3B35D");

    public static string FormatWithColor(string text, Color color)
    {
        return string.Format("[{0}]{1}[-]", NGUIText.EncodeColor(color), text);
    }
}

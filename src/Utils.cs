using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using I2.Loc;
using UnityEngine;

/// <summary>
/// The game's shared helpers, split by theme over the Utils.*.cs files: text lookups and strings
/// here; numbers and time in Utils.Format.cs; JSON and request tables in Utils.Json.cs; scene
/// objects, coroutines and layout in Utils.Objects.cs; items and tips in Utils.Items.cs; screens in
/// Utils.Screens.cs; player and benefit queries in Utils.Game.cs.
/// Inside Utils, Hashtable names the nested class below, so these files write
/// System.Collections.Hashtable for the plain table.
/// </summary>
public static partial class Utils
{
    /// <summary>A Hashtable under the Utils name (some files alias it).</summary>
    public class Hashtable : System.Collections.Hashtable
    {
    }

    /// <summary>Localized text of a key.</summary>
    public static string XLAT(string key)
    {
        return ScriptLocalization.Get(key, true);
    }

    /// <summary>
    /// Localized text of a key whose placeholders are filled from name/value pairs, for example
    /// XLAT("k", "0", 5, "1", "x") or XLAT("k", 0, 5): names may be numbers or strings.
    /// </summary>
    public static string XLAT(string key, params object[] pairs)
    {
        if (pairs == null || pairs.Length < 2)
            return XLAT(key);
        Dictionary<string, string> para = new Dictionary<string, string>();
        for (int i = 0; i + 1 < pairs.Length; i += 2)
            para[Convert.ToString(pairs[i])] = pairs[i + 1] == null ? string.Empty : pairs[i + 1].ToString();
        return ScriptLocalization.GetWithPara(key, para, true);
    }

    /// <summary>Colour of 0xRRGGBB, opaque.</summary>
    public static Color GetColorFromHex(uint hex)
    {
        return new Color(((hex >> 16) & 0xFF) / 255f, ((hex >> 8) & 0xFF) / 255f, (hex & 0xFF) / 255f, 1f);
    }

    /// <summary>Colour of 0xRRGGBBAA.</summary>
    public static Color GetColorFromHexAlpha(uint hex)
    {
        return new Color(((hex >> 24) & 0xFF) / 255f, ((hex >> 16) & 0xFF) / 255f, ((hex >> 8) & 0xFF) / 255f, (hex & 0xFF) / 255f);
    }

    /// <summary>0xRRGGBB of a colour (alpha dropped).</summary>
    public static uint GetRGBFromColor32(Color32 color)
    {
        return ((uint)color.r << 16) | ((uint)color.g << 8) | color.b;
    }

    /// <summary>The text wrapped in an NGUI colour tag: "[RRGGBB]text[-]".</summary>
    public static string GetColoredString(string text, Color color)
    {
        return string.Format("[{0:X2}{1:X2}{2:X2}]{3}[-]", ToByte(color.r), ToByte(color.g), ToByte(color.b), text);
    }

    public static string GetColoredString(string text, Color32 color)
    {
        return string.Format("[{0:X2}{1:X2}{2:X2}]{3}[-]", color.r, color.g, color.b, text);
    }

    static int ToByte(float channel)
    {
        return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
    }

    /// <summary>The text cut to at most maxLength characters.</summary>
    public static string GetLimitStr(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text;
        return text.Substring(0, maxLength);
    }

    /// <summary>The number with leading zeros to the given width: ZeroPad(7, 3) is "007".</summary>
    public static string ZeroPad(long value, int width)
    {
        return value.ToString().PadLeft(width, '0');
    }

    public static string ZeroPad(string value, int width)
    {
        return (value ?? string.Empty).PadLeft(width, '0');
    }

    static readonly string[] RomaNumerals = { "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };

    /// <summary>Roman numeral of 1 to 10 (troop tiers, ranks); other numbers as digits.</summary>
    public static string GetRomaNumeralsBelowTen(int number)
    {
        return number >= 1 && number < RomaNumerals.Length ? RomaNumerals[number] : number.ToString();
    }

    /// <summary>
    /// Input validator for alliance names (NGUI UIInput.onValidate): letters, digits and spaces
    /// only; anything else is refused.
    /// </summary>
    public static char AllianceNameValidator(string text, int charIndex, char addedChar)
    {
        return char.IsLetterOrDigit(addedChar) || addedChar == ' ' ? addedChar : (char)0;
    }

    public static string Base64Decode(string encoded)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
    }

    public static string ByteArray2String(byte[] bytes)
    {
        return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>Lower-case hex MD5 of the text's UTF-8 bytes.</summary>
    public static string GetMD5HashString(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Appends the text as a JSON string literal (quoted and escaped), as the local mail store
    /// writes its records.
    /// </summary>
    public static void SerializeString(string text, StringBuilder output)
    {
        output.Append(Newtonsoft.Json.JsonConvert.ToString(text ?? string.Empty));
    }
}

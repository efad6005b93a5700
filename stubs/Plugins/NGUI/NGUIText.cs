// Replacement for the NGUI widget library: NGUIText, text settings shared by the labels (loaded by
// UILabel.UpdateNGUIText), glyph widths, colour codes and the inline markup ([RRGGBB], [-], [b],
// [url=...]...[/url], ...), and the wrapping of text into lines.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	// The settings of the label last loaded by UILabel.UpdateNGUIText.
	public static int fontSize = 16;
	public static float spacingX = 0f;
	public static float spacingY = 0f;
	public static bool encoding = true;
	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;
	public static Alignment alignment = Alignment.Left;

	/// <summary>Space between two lines' tops.</summary>
	public static float lineHeight { get { return fontSize + spacingY; } }

	/// <summary>Width the glyph takes at the current font size, without spacing. No font is drawn,
	/// so glyphs get a fixed share of the font size: wide (CJK, full-width, emoji) ones a whole
	/// em, others half of it, control and zero-width characters none.</summary>
	public static float GetGlyphWidth(int ch, int prev)
	{
		if (ch < 32) return 0f;
		if (ch == 0x200B || ch == 0x200C || ch == 0x200D || ch == 0xFEFF || (ch >= 0xFE00 && ch <= 0xFE0F)) return 0f;
		if (ch >= 0xD800 && ch <= 0xDFFF) return ch <= 0xDBFF ? fontSize : 0f;
		if (IsWide(ch)) return fontSize;
		return fontSize * 0.5f;
	}

	static bool IsWide(int ch)
	{
		return (ch >= 0x1100 && ch <= 0x115F) || (ch >= 0x2E80 && ch <= 0xA4CF) || (ch >= 0xAC00 && ch <= 0xD7A3)
			|| (ch >= 0xF900 && ch <= 0xFAFF) || (ch >= 0xFE30 && ch <= 0xFE4F) || (ch >= 0xFF00 && ch <= 0xFF60)
			|| (ch >= 0xFFE0 && ch <= 0xFFE6);
	}

	static int HexValue(char c)
	{
		if (c >= '0' && c <= '9') return c - '0';
		if (c >= 'a' && c <= 'f') return c - 'a' + 10;
		if (c >= 'A' && c <= 'F') return c - 'A' + 10;
		return -1;
	}

	static bool IsHex(string text, int offset, int count)
	{
		if (text == null || offset < 0 || offset + count > text.Length) return false;
		for (int i = 0; i < count; ++i)
			if (HexValue(text[offset + i]) < 0) return false;
		return true;
	}

	/// <summary>The colour written as RRGGBB (or RRGGBBAA) hex digits at the offset; opaque white
	/// when the digits are not there.</summary>
	public static Color ParseColor(string text, int offset = 0)
	{
		if (!IsHex(text, offset, 6)) return Color.white;
		float r = (HexValue(text[offset]) * 16 + HexValue(text[offset + 1])) / 255f;
		float g = (HexValue(text[offset + 2]) * 16 + HexValue(text[offset + 3])) / 255f;
		float b = (HexValue(text[offset + 4]) * 16 + HexValue(text[offset + 5])) / 255f;
		float a = 1f;
		if (text.Length - offset == 8 && IsHex(text, offset + 6, 2))
			a = (HexValue(text[offset + 6]) * 16 + HexValue(text[offset + 7])) / 255f;
		return new Color(r, g, b, a);
	}

	/// <summary>The colour as RRGGBB hex digits, the form the markup reads.</summary>
	public static string EncodeColor(Color c)
	{
		int r = Mathf.Clamp(Mathf.RoundToInt(c.r * 255f), 0, 255);
		int g = Mathf.Clamp(Mathf.RoundToInt(c.g * 255f), 0, 255);
		int b = Mathf.Clamp(Mathf.RoundToInt(c.b * 255f), 0, 255);
		return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
	}

	static readonly string[] sTags = { "[-]", "[b]", "[/b]", "[i]", "[/i]", "[u]", "[/u]", "[s]", "[/s]", "[c]", "[/c]", "[sub]", "[/sub]", "[sup]", "[/sup]", "[/url]" };

	/// <summary>Length of the markup symbol starting at index (0 when there is none).</summary>
	public static int ParseSymbol(string text, int index)
	{
		if (text == null || index >= text.Length || text[index] != '[') return 0;
		foreach (string tag in sTags)
			if (string.CompareOrdinal(text, index, tag, 0, tag.Length) == 0) return tag.Length;
		if (index + 7 < text.Length && text[index + 7] == ']' && IsHex(text, index + 1, 6)) return 8;
		if (index + 9 < text.Length && text[index + 9] == ']' && IsHex(text, index + 1, 8)) return 10;
		if (string.CompareOrdinal(text, index, "[url=", 0, 5) == 0)
		{
			int close = text.IndexOf(']', index + 5);
			if (close > 0) return close - index + 1;
		}
		return 0;
	}

	/// <summary>The text without its markup.</summary>
	public static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text)) return text ?? "";
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int n = ParseSymbol(text, i);
			if (n > 0) { i += n; continue; }
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	/// <summary>Width of one line of text with the current settings (markup skipped when encoding).</summary>
	public static float CalculateLineWidth(string line)
	{
		float w = 0f;
		int prev = 0;
		bool first = true;
		for (int i = 0; i < line.Length; )
		{
			if (encoding)
			{
				int n = ParseSymbol(line, i);
				if (n > 0) { i += n; continue; }
			}
			char ch = line[i];
			if (!first) w += spacingX;
			w += GetGlyphWidth(ch, prev);
			prev = ch;
			first = false;
			++i;
		}
		return w;
	}

	/// <summary>Breaks the text into lines no wider than rectWidth, at spaces where it can and
	/// anywhere in a word too long for a line. Markup stays in the lines.</summary>
	public static List<string> WrapText(string text)
	{
		List<string> lines = new List<string>();
		if (string.IsNullOrEmpty(text))
		{
			lines.Add("");
			return lines;
		}
		foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
		{
			if (CalculateLineWidth(raw) <= rectWidth)
			{
				lines.Add(raw);
				continue;
			}
			StringBuilder line = new StringBuilder();
			int lastSpace = -1;
			for (int i = 0; i < raw.Length; )
			{
				int n = encoding ? ParseSymbol(raw, i) : 0;
				string piece = n > 0 ? raw.Substring(i, n) : raw[i].ToString();
				i += n > 0 ? n : 1;
				line.Append(piece);
				if (n > 0) continue;
				if (piece == " ") lastSpace = line.Length - 1;
				if (CalculateLineWidth(line.ToString()) <= rectWidth) continue;
				if (lastSpace > 0)
				{
					lines.Add(line.ToString(0, lastSpace));
					string rest = line.ToString(lastSpace + 1, line.Length - lastSpace - 1);
					line.Length = 0;
					line.Append(rest);
				}
				else if (line.Length > piece.Length)
				{
					lines.Add(line.ToString(0, line.Length - piece.Length));
					line.Length = 0;
					line.Append(piece);
				}
				lastSpace = -1;
			}
			lines.Add(line.ToString());
		}
		return lines;
	}

	/// <summary>Size the lines take when printed with the current settings.</summary>
	public static Vector2 CalculatePrintedSize(List<string> lines)
	{
		float w = 0f;
		foreach (string l in lines) w = Mathf.Max(w, CalculateLineWidth(l));
		float h = lines.Count == 0 ? 0f : lines.Count * fontSize + (lines.Count - 1) * spacingY;
		return new Vector2(w, h);
	}

	/// <summary>Where a line starts, from the left of the rectangle, for the alignment.</summary>
	public static float LineOffset(float lineWidth, Alignment align)
	{
		if (align == Alignment.Center) return (rectWidth - lineWidth) * 0.5f;
		if (align == Alignment.Right) return rectWidth - lineWidth;
		return 0f;
	}
}

// Replacement for the NGUI widget library: UILabel, a widget showing text with inline colour and
// url markup; it keeps its text, font size, spacing, alignment and effect, and measures the text
// it would print (no font is drawn, so glyphs take the fixed widths of NGUIText.GetGlyphWidth).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

	List<string> mLines;
	bool mProcessing;
	Vector2 mPrintedSize;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize == value) return;
			mFontSize = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public NGUIText.Alignment alignment
	{
		get { return mAlignment; }
		set
		{
			if (mAlignment == value) return;
			mAlignment = value;
			MarkAsChanged();
		}
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set
		{
			if (mEffectStyle == value) return;
			mEffectStyle = value;
			MarkAsChanged();
		}
	}

	/// <summary>Whether [RRGGBB], [-], [url=...] and the like are read as markup.</summary>
	public bool supportEncoding
	{
		get { return mEncoding; }
		set
		{
			if (mEncoding == value) return;
			mEncoding = value;
			ProcessText();
			MarkAsChanged();
		}
	}

	public int spacingX
	{
		get { return mSpacingX; }
		set { if (mSpacingX != value) { mSpacingX = value; ProcessText(); MarkAsChanged(); } }
	}

	public int spacingY
	{
		get { return mSpacingY; }
		set { if (mSpacingY != value) { mSpacingY = value; ProcessText(); MarkAsChanged(); } }
	}

	/// <summary>Space added between letters, as printed.</summary>
	public float effectiveSpacingX { get { return mSpacingX; } }

	/// <summary>Space added between lines, as printed.</summary>
	public float effectiveSpacingY { get { return mSpacingY; } }

	/// <summary>Whether the label wraps its text at its width or grows to fit it.</summary>
	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { if (mOverflow != value) { mOverflow = value; ProcessText(); MarkAsChanged(); } }
	}

	/// <summary>The text as printed: wrapped into lines at the label's width, markup kept.</summary>
	public string processedText
	{
		get
		{
			if (mLines == null) ProcessText();
			return string.Join("\n", mLines.ToArray());
		}
	}

	/// <summary>Size of the printed text.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (mLines == null) ProcessText();
			return mPrintedSize;
		}
	}

	public override int width
	{
		get { return base.width; }
		set
		{
			base.width = value;
			ProcessText();
		}
	}

	public override int height
	{
		get { return base.height; }
		set
		{
			base.height = value;
			ProcessText();
		}
	}

	/// <summary>The alignment in force: Automatic follows the pivot.</summary>
	NGUIText.Alignment effectiveAlignment
	{
		get
		{
			if (mAlignment != NGUIText.Alignment.Automatic) return mAlignment;
			Vector2 po = pivotOffset;
			if (po.x == 0f) return NGUIText.Alignment.Left;
			if (po.x == 1f) return NGUIText.Alignment.Right;
			return NGUIText.Alignment.Center;
		}
	}

	/// <summary>Loads this label's settings into NGUIText, for measuring text the way it prints.</summary>
	public void UpdateNGUIText()
	{
		NGUIText.fontSize = mFontSize;
		NGUIText.spacingX = mSpacingX;
		NGUIText.spacingY = mSpacingY;
		NGUIText.encoding = mEncoding;
		NGUIText.alignment = effectiveAlignment;
		NGUIText.rectWidth = mOverflow == Overflow.ResizeFreely ? 1000000 : mWidth;
		NGUIText.rectHeight = (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ? 1000000 : mHeight;
	}

	/// <summary>Wraps the text and measures it; a label set to resize takes the printed size.</summary>
	void ProcessText()
	{
		mProcessing = true;
		try { DoProcessText(); }
		finally { mProcessing = false; }
	}

	void DoProcessText()
	{
		UpdateNGUIText();
		mLines = NGUIText.WrapText(mText);
		if (mOverflow == Overflow.ClampContent && mFontSize > 0)
		{
			int maxLines = Mathf.Max(1, Mathf.FloorToInt((mHeight + mSpacingY) / (float)(mFontSize + mSpacingY)));
			if (mLines.Count > maxLines) mLines.RemoveRange(maxLines, mLines.Count - maxLines);
		}
		mPrintedSize = NGUIText.CalculatePrintedSize(mLines);
		if (mOverflow == Overflow.ResizeFreely)
			SetSize(Mathf.CeilToInt(mPrintedSize.x), Mathf.CeilToInt(mPrintedSize.y));
		else if (mOverflow == Overflow.ResizeHeight)
			SetSize(mWidth, Mathf.CeilToInt(mPrintedSize.y));
	}

	/// <summary>The url of the [url=...] link printed at the world position, or null.</summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		int index = GetCharacterIndexAtPosition(worldPos);
		if (index < 0 || !mEncoding) return null;
		string s = processedText;
		string url = null;
		for (int i = 0; i < index && i < s.Length; )
		{
			int n = NGUIText.ParseSymbol(s, i);
			if (n == 0) { ++i; continue; }
			if (string.CompareOrdinal(s, i, "[url=", 0, 5) == 0) url = s.Substring(i + 5, n - 6);
			else if (string.CompareOrdinal(s, i, "[/url]", 0, 6) == 0) url = null;
			i += n;
		}
		return url;
	}

	/// <summary>Index in processedText of the character printed at the world position, or -1.</summary>
	public int GetCharacterIndexAtPosition(Vector3 worldPos)
	{
		if (mLines == null) ProcessText();
		UpdateNGUIText();
		Vector3 local = cachedTransform.InverseTransformPoint(worldPos);
		Vector3[] c = localCorners;
		float x = local.x - c[0].x;
		float fromTop = c[1].y - local.y;
		float lh = mFontSize + mSpacingY;
		if (fromTop < 0f || lh <= 0f) return -1;
		int line = Mathf.FloorToInt(fromTop / lh);
		if (line >= mLines.Count) return -1;

		int start = 0;
		for (int i = 0; i < line; ++i) start += mLines[i].Length + 1;
		string l = mLines[line];
		float pos = NGUIText.LineOffset(NGUIText.CalculateLineWidth(l), effectiveAlignment);
		if (x < pos) return -1;
		int prev = 0;
		for (int i = 0; i < l.Length; )
		{
			int n = mEncoding ? NGUIText.ParseSymbol(l, i) : 0;
			if (n > 0) { i += n; continue; }
			float w = NGUIText.GetGlyphWidth(l[i], prev) + mSpacingX;
			if (x < pos + w) return start + i;
			pos += w;
			prev = l[i];
			++i;
		}
		return -1;
	}

	protected override void OnSizeChanged()
	{
		base.OnSizeChanged();
		if (!mProcessing) mLines = null;
	}

	/// <summary>Sizes the label to its printed text.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UpdateNGUIText();
		NGUIText.rectWidth = 1000000;
		Vector2 size = NGUIText.CalculatePrintedSize(NGUIText.WrapText(mText));
		SetSize(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
		ProcessText();
	}
}

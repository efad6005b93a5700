// Replacement for the NGUI widget library: UIInput, a text field: it keeps its value, shows it (or
// defaultText when empty and not selected) on its label, passes typed characters through
// onValidate, and raises onChange when the value changes and onSubmit on submit.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>Returns the character to add for addedChar at charIndex of text, or 0 to refuse it.</summary>
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose onChange or onSubmit is running.</summary>
	public static UIInput current;

	/// <summary>The input being typed into.</summary>
	public static UIInput selection;

	/// <summary>Label that shows the value (or the default text).</summary>
	public UILabel label;

	/// <summary>Maximum number of characters, 0 for no limit.</summary>
	public int characterLimit = 0;

	public OnValidate onValidate;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	protected string mDefaultText = "";
	bool mDefaultTextSet;

	/// <summary>Text shown while the field is empty and not selected (the label's initial text).</summary>
	public string defaultText
	{
		get
		{
			TakeDefaultText();
			return mDefaultText;
		}
		set
		{
			mDefaultText = value ?? "";
			mDefaultTextSet = true;
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set { Set(value, true); }
	}

	public string text
	{
		get { return value; }
		set { this.value = value; }
	}

	/// <summary>Whether the field takes the typed characters.</summary>
	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value)
			{
				if (selection == this) return;
				if (selection != null) selection.isSelected = false;
				selection = this;
			}
			else if (selection == this) selection = null;
			UpdateLabel();
		}
	}

	/// <summary>The label's text at start is the default text.</summary>
	void Awake()
	{
		TakeDefaultText();
	}

	void TakeDefaultText()
	{
		if (mDefaultTextSet || label == null) return;
		mDefaultText = label.text;
		mDefaultTextSet = true;
	}

	void Start()
	{
		UpdateLabel();
	}

	void OnDisable()
	{
		if (selection == this) selection = null;
	}

	protected void Set(string val, bool notify)
	{
		if (val == null) val = "";
		if (characterLimit > 0 && val.Length > characterLimit) val = val.Substring(0, characterLimit);
		TakeDefaultText();
		if (mValue == val)
		{
			UpdateLabel();
			return;
		}
		mValue = val;
		UpdateLabel();
		if (notify) Run(onChange);
	}

	/// <summary>Shows the value, or the default text when the field is empty and not selected.</summary>
	public void UpdateLabel()
	{
		if (label == null) return;
		label.text = (string.IsNullOrEmpty(mValue) && !isSelected) ? defaultText : mValue;
	}

	/// <summary>Types the characters at the end of the value, each passed through onValidate and the
	/// character limit. A newline submits instead.</summary>
	public void Insert(string typed)
	{
		if (string.IsNullOrEmpty(typed)) return;
		StringBuilder sb = new StringBuilder(mValue);
		foreach (char c in typed)
		{
			if (c == '\n' && onValidate == null)
			{
				Set(sb.ToString(), true);
				Submit();
				return;
			}
			if (characterLimit > 0 && sb.Length >= characterLimit) break;
			char ch = c;
			if (onValidate != null) ch = onValidate(sb.ToString(), sb.Length, ch);
			if (ch == 0) continue;
			sb.Append(ch);
		}
		Set(sb.ToString(), true);
	}

	/// <summary>Raises onSubmit.</summary>
	public void Submit()
	{
		Run(onSubmit);
	}

	void Run(List<EventDelegate> list)
	{
		UIInput prev = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = prev;
		}
	}

	/// <summary>A click selects the field.</summary>
	void OnClick()
	{
		if (enabled) isSelected = true;
	}

	/// <summary>Selection given or taken by the input.</summary>
	void OnSelect(bool selected)
	{
		if (enabled || !selected) isSelected = selected;
	}
}

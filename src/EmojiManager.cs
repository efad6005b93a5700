using System;
using System.Collections.Generic;
using UI;

/// <summary>
/// Emoji in player text. Text carries an emoji as its code (":smile:"); labels show it as the
/// emoji character once ProcessEmojiLabel has run. ShowEmojiInput opens the emoji picker, which
/// gives back the picked code.
/// </summary>
public class EmojiManager
{
    const string PICKER_POPUP = "Chat/EmojiInputPopup";

    private static EmojiManager _instance;

    public static EmojiManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new EmojiManager();
            return _instance;
        }
    }

    /// <summary>The emoji the picker offers: code and character.</summary>
    public static readonly KeyValuePair<string, string>[] Emojis =
    {
        new KeyValuePair<string, string>(":smile:", "\U0001F604"),
        new KeyValuePair<string, string>(":laugh:", "\U0001F602"),
        new KeyValuePair<string, string>(":wink:", "\U0001F609"),
        new KeyValuePair<string, string>(":love:", "\U0001F60D"),
        new KeyValuePair<string, string>(":cool:", "\U0001F60E"),
        new KeyValuePair<string, string>(":sad:", "\U0001F622"),
        new KeyValuePair<string, string>(":angry:", "\U0001F620"),
        new KeyValuePair<string, string>(":surprise:", "\U0001F62E"),
        new KeyValuePair<string, string>(":thumbsup:", "\U0001F44D"),
        new KeyValuePair<string, string>(":fire:", "\U0001F525"),
        new KeyValuePair<string, string>(":sword:", "\u2694"),
        new KeyValuePair<string, string>(":crown:", "\U0001F451"),
    };

    /// <summary>Parameter of the picker popup: what to do with the picked code.</summary>
    public class PickerParameter : Popup.PopupParameter
    {
        public Action<string> onPicked;
    }

    /// <summary>Shows the emoji of the label's text as characters.</summary>
    public void ProcessEmojiLabel(UILabel label)
    {
        if (label == null || string.IsNullOrEmpty(label.text))
            return;
        label.text = ReplaceCodes(label.text);
    }

    public string ReplaceCodes(string text)
    {
        foreach (KeyValuePair<string, string> emoji in Emojis)
            text = text.Replace(emoji.Key, emoji.Value);
        return text;
    }

    /// <summary>Opens the emoji picker; onPicked gets the code of the emoji chosen.</summary>
    public void ShowEmojiInput(Action<string> onPicked)
    {
        UIManager.inst.OpenPopup(PICKER_POPUP, new PickerParameter { onPicked = onPicked });
    }
}

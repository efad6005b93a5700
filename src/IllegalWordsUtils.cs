using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The bad-word filter for player text (names, mottos, mail, chat). The words are the lines of the
/// text asset "Config/IllegalWords", read on first use; matching ignores case.
/// </summary>
public static class IllegalWordsUtils
{
    const string WORDS_ASSET = "Config/IllegalWords";

    static List<string> _words;

    static List<string> Words
    {
        get
        {
            if (_words == null)
            {
                _words = new List<string>();
                TextAsset asset = Resources.Load(WORDS_ASSET) as TextAsset;
                if (asset != null && !string.IsNullOrEmpty(asset.text))
                    foreach (string line in asset.text.Split('\n'))
                        if (line.Trim().Length > 0)
                            _words.Add(line.Trim());
            }
            return _words;
        }
    }

    /// <summary>The text with every bad word replaced by as many '*'.</summary>
    public static string Filter(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        foreach (string word in Words)
        {
            int at = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            while (at >= 0)
            {
                text = text.Substring(0, at) + new string('*', word.Length) + text.Substring(at + word.Length);
                at = text.IndexOf(word, at + word.Length, StringComparison.OrdinalIgnoreCase);
            }
        }
        return text;
    }

    public static bool HasIllegalWords(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        foreach (string word in Words)
            if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
        return false;
    }

    /// <summary>Whether the text has bad words; if so the player is told, and the caller does not go on.</summary>
    public static bool WarningIllegalWords(string text)
    {
        if (!HasIllegalWords(text))
            return false;
        UIManager.inst.toast.Show(Utils.XLAT("toast_illegal_words"));
        return true;
    }

    /// <summary>Forgets the word list (it is read again on next use).</summary>
    public static void Dispose()
    {
        _words = null;
    }
}

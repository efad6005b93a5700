/*
 * Process-wide static switches, both off by default, and a shared key list.
 */
using UnityEngine;
using System.Collections.Generic;

public static class LogLangSourceTerms {

    public static bool logKeys = false;
    public static bool highlightLocalized = false;
    public static List<string> keys = new List<string>();
}

// Replacement for the I2 Localization library (namespace I2.Loc): ScriptLocalization.Get and the
// project's extensions GetWithPara / GetWithMultyContents. The terms are the game's own: Get hands on
// to QuadaNo.Localization.Instance.Get (src/QuadaNo/Localization.cs), which reads the translations
// file of the current language (Resources "GameAssets/Languages/InGame/language_<lang>" and
// ".../Loading/language_<lang>", copied to persistentDataPath/GameAssets/Languages/ and loaded by
// Language.Initialize / Localization.Reload*Language). A term missing from the file gives the key back.
// That class lives in the game's assembly, which builds on this one, so it is found by name at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        private static Func<string, bool, string> _get;
        private static bool _looked;

        /// <summary>The translation of a term in the current language; the key itself when the term is missing.</summary>
        public static string Get(string Term, bool FixForRTL = true)
        {
            Func<string, bool, string> get = FindGameLocalization();
            if (get != null)
            {
                return get(Term, FixForRTL);
            }
            return Term ?? string.Empty;
        }

        /// <summary>The translation with each "{name}" replaced by the value of that name in para.</summary>
        public static string GetWithPara(string Term, Dictionary<string, string> para, bool FixForRTL = true)
        {
            string value = Get(Term, FixForRTL);
            foreach (KeyValuePair<string, string> pair in para)
            {
                value = value.Replace("{" + pair.Key + "}", pair.Value);
            }
            return value;
        }

        /// <summary>The translation with "{0}", "{1}", ... replaced by the contents in order.</summary>
        public static string GetWithMultyContents(string Term, bool FixForRTL = true, params string[] contents)
        {
            string value = Get(Term, FixForRTL);
            for (int i = 0; i < contents.Length; i++)
            {
                value = value.Replace("{" + i + "}", contents[i]);
            }
            return value;
        }

        private static Func<string, bool, string> FindGameLocalization()
        {
            if (_looked)
            {
                return _get;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType("QuadaNo.Localization", false);
                if (type == null)
                {
                    continue;
                }
                PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                MethodInfo get = type.GetMethod("Get", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(string), typeof(bool) }, null);
                if (instance != null && get != null)
                {
                    // The game's Localization is a singleton that is never replaced, so the call is bound to it once.
                    _get = (Func<string, bool, string>)Delegate.CreateDelegate(typeof(Func<string, bool, string>), instance.GetValue(null), get);
                    _looked = true;
                    return _get;
                }
            }
            return null;
        }
    }
}

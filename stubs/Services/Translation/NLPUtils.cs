// Stand-in for the machine-translation client of chat and mail (NLPTrans.NLPUtils): no translation
// service is reached; every request answers at once through the caller's callback with the text
// unchanged, in its source language.
using System;

namespace NLPTrans
{
    public class NLPUtils
    {
        private static readonly NLPUtils _instance = new NLPUtils();

        public static NLPUtils Instance
        {
            get { return _instance; }
        }

        /// <summary>callback(success, translated text, language of that text).</summary>
        public void TranslateAsyc(string text, string targetLanguage, string sourceLanguage, string uid, string scene, Action<bool, string, string> callback)
        {
            if (callback != null)
            {
                callback(true, text, sourceLanguage);
            }
        }
    }
}

// Stand-in for the game's CDN, served by the server stand-in: the translation files the client's
// language sync downloads (the manifest's translate.base_url, "<base>_loading/<version>/language_<lang>.json"
// for the loading screen and "<base>/<version>/language_<lang>.json" in game). They come from the
// "languages" folder beside the program (Loading/ and InGame/), a copy of the translations the client
// ships (Assets/Resources/GameAssets/Languages); the stand-in holds one version of each file.
using System;
using System.IO;

namespace GameServerStandIn
{
    public sealed class AssetFiles
    {
        /// <summary>The path of the translation files below the server's address (the manifest's base_url).</summary>
        public const string LanguagePath = "/assets/language";

        private readonly string _root;

        public AssetFiles(string root)
        {
            _root = root;
        }

        /// <summary>The local file a GET of this URL path answers with, or null.</summary>
        public string Find(string urlPath)
        {
            string kind;
            string rest;
            if (urlPath.StartsWith(LanguagePath + "_loading/", StringComparison.Ordinal))
            {
                kind = "Loading";
                rest = urlPath.Substring(LanguagePath.Length + "_loading/".Length);
            }
            else if (urlPath.StartsWith(LanguagePath + "/", StringComparison.Ordinal))
            {
                kind = "InGame";
                rest = urlPath.Substring(LanguagePath.Length + 1);
            }
            else
            {
                return null;
            }
            // <version>/language_<lang>.json
            string[] parts = rest.Split('/');
            if (parts.Length != 2 || !parts[1].StartsWith("language_", StringComparison.Ordinal)
                || !parts[1].EndsWith(".json", StringComparison.Ordinal) || parts[1].Contains(".."))
            {
                return null;
            }
            string file = Path.Combine(_root, kind, parts[1]);
            return File.Exists(file) ? file : null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screen paths that code opens whose class was missing or has another name than the path
    /// (ScreenPaths.txt): each loads, through the prefab paths UIManager opens, a screen of its class.
    /// </summary>
    [Collection("Game")]
    public class ScreenPathTests
    {
        public ScreenPathTests(GameFixture game)
        {
        }

        [Fact]
        public void EveryOpenedPathCarriesItsScreenClass()
        {
            Dictionary<string, string> prefabs = File.ReadAllLines(Path.Combine(Application.dataPath, "prefabs.tsv"))
                .Select(line => line.Split('\t')).Where(cells => cells.Length == 2).ToDictionary(cells => cells[0], cells => cells[1]);
            List<string> wrong = new List<string>();
            foreach (string path in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ScreenPaths.txt")))
            {
                string expected;
                if (!prefabs.TryGetValue(path, out expected))
                {
                    expected = path.Substring(path.LastIndexOf('/') + 1);
                }
                // The screen class is the first of the scripts the prefab's root carries.
                expected = expected.Split(' ')[0];
                Type type = typeof(UIManager).Assembly.GetType(expected);
                string folder = type != null && typeof(Dialog).IsAssignableFrom(type) ? UIManager.DIALOG_PATH : UIManager.POPUP_PATH;
                GameObject prefab = AssetManager.Instance.Load(folder + path) as GameObject;
                UIControler screen = prefab == null ? null : prefab.GetComponent<UIControler>();
                if (screen == null || (screen.GetType().Name != expected && screen.GetType().FullName != expected))
                {
                    wrong.Add(path + " -> " + (screen == null ? "no screen" : screen.GetType().Name));
                }
            }
            Assert.Empty(wrong);
        }
    }
}

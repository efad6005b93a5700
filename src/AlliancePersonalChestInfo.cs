using System;
using System.Collections.Generic;

/// <summary>
/// Personal chest row. Its description can take parameters taken from formula.
/// </summary>
public class AlliancePersonalChestInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "category")]
	public string category;

	[Config(Name = "formula")]
	public string formula;

	[Config(Name = "chest_id")]
	public long chestId;

	[Config(Name = "description")]
	public string description;

	/// <summary>
	/// With no formula, this is a plain lookup of the description key.
	/// </summary>
	public string LocalDescription
	{
		get
		{
			if (string.IsNullOrEmpty(formula))
			{
				return I2.Loc.ScriptLocalization.Get(description);
			}
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			int num = 0;
			// Parses "k=v&k=v". For example, "quality=3&level=5" gives {"0": localized
			// "equip_color_3", "1": "5"}.
			string[] array = formula.Split(new char[1] { '&' }, StringSplitOptions.RemoveEmptyEntries);
			if (array != null)
			{
				string[] array2 = array;
				foreach (string text in array2)
				{
					string[] array3 = text.Split(new char[1] { '=' }, StringSplitOptions.RemoveEmptyEntries);
					// A pair with no value is skipped and does not use up a placeholder index.
					if (array3.Length < 2)
					{
						continue;
					}
					string text2 = array3[1];
					// Only the "quality" key gets its value localized. Every other value is passed
					// on verbatim.
					if (array3[0] == "quality")
					{
						string key = "equip_color_" + text2;
						text2 = I2.Loc.ScriptLocalization.Get(key);
					}
					dictionary.Add(num.ToString(), text2);
					num++;
				}
			}
			return I2.Loc.ScriptLocalization.GetWithPara(description, dictionary);
		}
	}
}

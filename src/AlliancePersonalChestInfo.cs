/*
 * Holds one personal chest row and builds its localized description. With no formula, the
 * description key is translated directly. Otherwise each key=value pair of the formula becomes a
 * numbered parameter passed to the localizer along with the description key.
 */
using System;
using System.Collections.Generic;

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

	public string LocalDescription
	{
		get
		{
			if (string.IsNullOrEmpty(formula))
			{
				return I2.Loc.ScriptLocalization.Get(description);
			}
			Dictionary<string, string> para = new Dictionary<string, string>();
			int index = 0;
			// Example: "quality=3&level=5" gives para {"0": the translation of "equip_color_3",
			// "1": "5"}. A pair without both a key and a value is skipped and takes no index, so
			// the numbering stays gapless.
			string[] pairs = formula.Split(new char[1] { '&' }, StringSplitOptions.RemoveEmptyEntries);
			if (pairs != null)
			{
				foreach (string pair in pairs)
				{
					string[] keyAndValue = pair.Split(new char[1] { '=' }, StringSplitOptions.RemoveEmptyEntries);
					if (keyAndValue.Length < 2)
					{
						continue;
					}
					string paramValue = keyAndValue[1];
					if (keyAndValue[0] == "quality")
					{
						string key = "equip_color_" + paramValue;
						paramValue = I2.Loc.ScriptLocalization.Get(key);
					}
					para.Add(index.ToString(), paramValue);
					index++;
				}
			}
			return I2.Loc.ScriptLocalization.GetWithPara(description, para);
		}
	}
}

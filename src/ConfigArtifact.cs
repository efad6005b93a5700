/*
 * Describes artifacts and loads them from config. ArtifactInfo holds one parsed row plus helpers
 * for localised text, image paths, benefit pairs and the time limit of timed artifacts.
 * ConfigArtifact builds lookups by string id and by internal id, and keeps a list of valid
 * entries. That list is ordered by the long value DB.DatabaseTools.UpdateData yields for each id,
 * and it is searched by active effect.
 */
using System.Collections.Generic;
using System.Collections;

public class ArtifactInfo
{
	public const string LIGHT_WAND_EFFECT = "light_wand";
	public const string DARK_WAND_EFFECT = "dark_wand";

	public long internalId;
	[Config(Name = "id")]
	public string id;
	[Config(Name = "position")]
	public int position;
	[Config(Name = "delete_type")]
	public string deleteType;
	[Config(Name = "delete_type_param_1")]
	public string deleteTypeParam;
	[Config(Name = "name")]
	public string name;
	[Config(Name = "icon")]
	public string icon;
	[Config(Name = "description")]
	public string description;
	[Config(Name = "active_effect")]
	public string activeEffect;
	[Config(Name = "active_effect_value_1")]
	public float activeEffectValue;
	[Config(Name = "active_effect_value_2")]
	public float activeEffectValue2;
	[Config(Name = "active_cd")]
	public int activeCdTime;
	[Config(Name = "gain_method_param_1")]
	public float gainMethodParam1;
	[Config(Name = "gain_method_param_2")]
	public float gainMethodParam2;
	[Config(Name = "gain_method_param_3")]
	public float gainMethodParam3;
	[Config(Name = "gain_method_description")]
	public string gainMethodDescription;
	[Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
	public Benefits benefits;

	#region Helper
	/// <summary>
	/// Returns null when no Benefits were parsed for this row.
	/// </summary>
	public List<Benefits.BenefitValuePair> GetArtifactBenefits()
	{
		if (benefits != null)
		{
			List<Benefits.BenefitValuePair> values = benefits.GetBenefitsPairs(false);
			return values;
		}
		return null;
	}

	public string Name
	{
		get { return Utils.XLAT(name); }
	}

	public string Description
	{
		get { return Utils.XLAT(description); }
	}

	public string ImagePath
	{
		get { return "Texture/Artifact/" + icon; }
	}

	// 永久神器边框图片路径
	public string NormalArtifactFramePath
	{
		get { return "Texture/Equipment/frame_equipment_5"; }
	}

	// 限时神器边框图片路径
	public string TimeLimitedArtifactFramePath
	{
		get { return "Texture/Equipment/frame_equipment_3"; }
	}

	// 限时神器边框资源名称
	public string TimeLimitedArtifactFrameIcon
	{
		get { return "frame_equipment_3"; }
	}

	/// <summary>
	/// Each option is keyed by its position, "0", "1" and so on, and the keys fill the placeholders
	/// of the localised description. A null or empty description is passed as the empty string.
	/// </summary>
	public string GetSpecialDescription(params object[] options)
	{
		var valuePair = new Dictionary<string, string>();
		if (options != null)
		{
			for (int i = 0; i < options.Length; i++)
			{
				valuePair.Add(i.ToString(), options[i].ToString());
			}
		}

		return I2.Loc.ScriptLocalization.GetWithPara(string.IsNullOrEmpty(description) ? string.Empty : description, valuePair, true);
	}

	/// <summary>
	/// The three gain-method parameters fill placeholders "0", "1" and "2" in that order.
	/// </summary>
	public string GainMethodDescription
	{
		get
		{
			Dictionary<string, string> paraValue = new Dictionary<string, string>();
			paraValue.Add("0", gainMethodParam1.ToString());
			paraValue.Add("1", gainMethodParam2.ToString());
			paraValue.Add("2", gainMethodParam3.ToString());

			return I2.Loc.ScriptLocalization.GetWithPara(gainMethodDescription, paraValue, true);
		}
	}

	// 是否为限时道具
	public bool IsTimeLimitArtifact
	{
		get
		{
			// Only the exact delete_type "time" counts as time-limited.
			return this.deleteType == "time";
		}
	}

	// 道具限时时间
	public int ArtifactLimitTime
	{
		get
		{
			if (IsTimeLimitArtifact)
			{
				// delete_type_param_1 is read as hours and converted to seconds: "2" gives 7200
				// and "0.5" gives 1800. Unparseable text leaves hour at 0, and untimed artifacts
				// also give 0.
				float hour = 0;
				float.TryParse(deleteTypeParam, out hour);
				float second = (float)hour * 60 * 60;
				return (int)second;
			}
			return 0;
		}
	}
	#endregion
}

public class ConfigArtifact
{
	private Dictionary<string, ArtifactInfo> datas;
	private Dictionary<long, ArtifactInfo> dicByUniqueId;
	private List<ArtifactInfo> artifactInfoList = new List<ArtifactInfo>();
	public void BuildDB(object res)
	{
		ConfigParse parser = new ConfigParse();
		parser.Parse<ArtifactInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

		var it = datas.Values.GetEnumerator();
		while (it.MoveNext())
		{
			if (it.Current == null)
				continue;
			if (string.IsNullOrEmpty(it.Current.id))
				continue;
			artifactInfoList.Add(it.Current);
		}


		// Both keys start at 0 before UpdateData is called, and the list is sorted by these long
		// values in ascending order. The order of this list decides which artifact
		// GetArtifactByActiveEffect finds first.
		artifactInfoList.Sort((ArtifactInfo a, ArtifactInfo b) =>
		{
			long aId = 0;
			long bId = 0;
			DB.DatabaseTools.UpdateData(a.id, ref aId);
			DB.DatabaseTools.UpdateData(b.id, ref bId);
			return aId.CompareTo(bId);
		});
	}

	public List<ArtifactInfo> GetArtifactInfoList()
	{
		return artifactInfoList;
	}

	public ArtifactInfo Get(long interalId)
	{
		if (dicByUniqueId.ContainsKey(interalId))
			return dicByUniqueId[interalId];

		return null;
	}

	public ArtifactInfo Get(string id)
	{
		if (datas.ContainsKey(id))
			return datas[id];

		return null;
	}

	/// <summary>
	/// Returns the first artifact in the sorted list with an exactly matching activeEffect, or null
	/// if there is none.
	/// </summary>
	public ArtifactInfo GetArtifactByActiveEffect(string activeEffect)
	{
		return artifactInfoList.Find(x => x.activeEffect == activeEffect);
	}
}

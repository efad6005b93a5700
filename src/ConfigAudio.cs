/*
 * Loads the audio table into a map from id to resource path. BuildDB finds the "id" and "path"
 * columns from the headers row and removes that row from the caller's Hashtable. It turns each
 * remaining row into an AudioData and sets Builded only after a full pass, so an early error
 * return leaves it false.
 */
using System.Collections.Generic;
using System.Collections;

public class AudioData
{
	public string id;
	public string fullname;
}

public class ConfigAudio
{
	public bool Builded = false;

	private Dictionary<string, AudioData> _AudioPair = new Dictionary<string, AudioData>();

	public void BuildDB(object res)
	{
		Hashtable table = res as Hashtable;
		if (table == null)
		{
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
			return;
		}

		ArrayList headers = table["headers"] as ArrayList;
		if (headers == null)
		{
			D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", GetType());
			return;
		}
		int id = ConfigManager.GetIndex(headers, "id");
		int path = ConfigManager.GetIndex(headers, "path");
		table.Remove("headers");

		foreach (object key in table.Keys)
		{
			AudioData data = new AudioData();
			ArrayList values = table[key] as ArrayList;
			if (values == null)
			{
				continue;
			}

			data.id = ConfigManager.GetString(values, id);
			data.fullname = ConfigManager.GetString(values, path);
			PushData(data.id, data);
		}

		Builded = true;
	}

	/// <summary>
	/// When an id repeats, the first entry is kept and later ones are ignored.
	/// </summary>
	public void PushData(string id, AudioData data)
	{
		if (!_AudioPair.ContainsKey(id))
		{
			_AudioPair.Add(id, data);
		}
	}

	public void Clear()
	{
		if (_AudioPair != null)
			_AudioPair.Clear();
		Builded = false;
	}

	/// <summary>
	/// Returns null when the id is unknown.
	/// </summary>
	public AudioData GetData(string id)
	{
		AudioData data = null;
		_AudioPair.TryGetValue(id, out data);
		return data;
	}
}

/*
 * Loads the dragon knight buff table into two dictionaries, one keyed by string ID and one by long
 * internal id, and serves lookups from them. Each buff row exposes a localized name and an icon
 * path built from its config fields. Clear drops both dictionaries, so BuildDB must run again
 * before Contains or the string lookup is used.
 */
using System.Collections;
using System.Collections.Generic;

using I2.Loc;

public class DragonKnightTalentBuffInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                                       // ID		Buff	-	Buff
    [Config(Name = "name")]
    public string Name = string.Empty;                                      // 名称
    [Config(Name = "icon")]
    public string Icon;                                                     // icon	Buff图标	-	buff图标
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits Benefit;                                                // 作用
    
    public string LocalName
    {
        get
        {
            // Name serves as the localization key, which I2's ScriptLocalization resolves to
            // display text.
            return ScriptLocalization.Get(this.Name, true);
        }
    }

    public string IconPath
    {
        get
        {
            // Uses the same folder as the talent images, so buff icons and talent icons share one
            // texture directory.
            return "Texture/DragonKnight/TalentIcons/" + this.Icon;
        }
    }
}

public class ConfigDragonKnightTalentBuff
{
    private Dictionary<string, DragonKnightTalentBuffInfo> _datas;
    private Dictionary<long, DragonKnightTalentBuffInfo> _dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    public void BuildDB(object res)
    {
        parse.Parse<DragonKnightTalentBuffInfo, string>(res as Hashtable, "ID", out _datas, out _dicByUniqueId);
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            _datas = null;
        }

        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
            _dicByUniqueId = null;
        }
    }

    public bool Contains(long internalId)
    {
        return _dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return _datas.ContainsKey(id);
    }

    /// <summary>
    /// Returns null when the table is cleared or not yet built, or when the id is absent.
    /// </summary>
    public DragonKnightTalentBuffInfo GetData(long internalId)
    {
        if (_dicByUniqueId != null && _dicByUniqueId.ContainsKey(internalId))
        {
            return _dicByUniqueId[internalId];
        }

        return null;
    }

    public DragonKnightTalentBuffInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }
}

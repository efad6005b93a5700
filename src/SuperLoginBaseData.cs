/*
 * Holds one sign-in group's time window and its per-day reward states, decoded from a server
 * Hashtable. Decode reads start_time, end_time and user_data, then rebuilds RewardStateDict from
 * user_data by parsing each key and value as an integer. The properties are virtual so that
 * subclasses can change what they expose.
 */
using System.Collections;
using System.Collections.Generic;

public class SuperLoginBaseData
{
    /// <summary>
    /// Group ids that appear as keys in the server reply and in SuperLoginPayload's dictionary.
    /// </summary>
    public struct SuperLoginGroup
    {
        public const string CHRISTMAS_EVE = "super_log_in_christmas";
        public const string FIRST_ANNIVERSARY = "super_log_in_1_year_celebration";
        public const string SECOND_ANNIVERSARY = "super_log_in_anniversary_2";
    }

    public struct Params
    {
        public const string START_TIME = "start_time";
        public const string END_TIME = "end_time";
        public const string USER_DATA = "user_data";
    }
    
    protected long _startTime = 0;
    protected long _endTime = 0;
    protected Hashtable _userSuperLoginData = new Hashtable();
    protected Dictionary<int, int> _rewardStateDict = new Dictionary<int, int>();

    public virtual long StartTime { get { return _startTime; } }
    public virtual long EndTime { get { return _endTime; } }
    public virtual Hashtable UserSuperLoginData { get { return _userSuperLoginData; } }
    public virtual Dictionary<int, int> RewardStateDict { get { return _rewardStateDict; } }

    public virtual bool Decode(Hashtable data)
    {
        // ret becomes true when any of the three updates reports true; a null table returns false
        // and changes nothing.
        bool ret = false;
        if (data == null)
        {
            return false;
        }

        ret |= DB.DatabaseTools.UpdateData(data, Params.START_TIME, ref _startTime);
        ret |= DB.DatabaseTools.UpdateData(data, Params.END_TIME, ref _endTime);
        // Without user_data, the previous _userSuperLoginData is kept and the dictionary below is
        // rebuilt from it.
        if (data[Params.USER_DATA] != null)
        {
            ret |= DB.DatabaseTools.CheckAndParseOrgData(data[Params.USER_DATA] as Hashtable, out _userSuperLoginData);
        }

        if (_rewardStateDict != null)
        {
            _rewardStateDict.Clear();
            if (_userSuperLoginData != null)
            {
                IDictionaryEnumerator _userSuperLoginDataEn = _userSuperLoginData.GetEnumerator();
                while (_userSuperLoginDataEn.MoveNext())
                {
                    int key = -1, value = -1;
                    // On failure TryParse writes 0, not the -1 set above, so a non-numeric key or
                    // value becomes 0. For example, user_data {"3": "1"} maps day 3 to state 1.
                    int.TryParse(_userSuperLoginDataEn.Key.ToString(), out key);
                    int.TryParse(_userSuperLoginDataEn.Value.ToString(), out value);
                    // When two source keys parse to the same number, such as "03" and "3", only
                    // the first one enumerated is kept.
                    if (!_rewardStateDict.ContainsKey(key))
                    {
                        _rewardStateDict.Add(key, value);
                    }
                }
            }                        
        }
        return ret;
    }
}

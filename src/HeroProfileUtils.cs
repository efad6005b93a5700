/*
 * Keeps per-user viewed flags for hero profiles that the config marks as new, stored in
 * PlayerPrefsEx under "hero_profile_" plus the profile id. It also checks and requests hero
 * portrait unlocks.
 */
using System.Collections;

public class HeroProfileUtils
{
    /// <summary>
    /// 是否存在未查看过的HeroProfile信息, 用于方法UI上的红点提示
    /// </summary>
    public static bool HasNewHeroProfile()
    {           
        var profileInfo = ConfigManager.inst.DB_HeroProfile.GetHeroProfileInfoList();
        if(profileInfo!=null)
        {
            for(int i=0;i<profileInfo.Count;i++)
            {
                if(profileInfo[i].IsNew)
                {
                    // A missing key reads as 1, so new profiles that were never stored count as
                    // unviewed, and any single unviewed profile is enough.
                    int isNew = PlayerPrefsEx.GetIntByUid("hero_profile_" + profileInfo[i].id, 1);
                    if(isNew==1)
                    {
                        return true;
                    }
                }
            }
        }        
        return false;
    }
        
    /// <summary>
    /// 设置HeroProfile为已查看状态
    /// </summary>
    /// <param name="isNew">If set to <c>true</c> is new.</param>
    public static void SetProfileNewStatus(bool isNew = false)
    {   
        var profileInfo = ConfigManager.inst.DB_HeroProfile.GetHeroProfileInfoList();
        if (profileInfo != null)
        {
            for (int i = 0;i < profileInfo.Count;i++)
            {
                if (profileInfo[i].IsNew)
                {
                    // Only profiles flagged IsNew are written, with 0 by default and 1 when isNew
                    // is true.
                    PlayerPrefsEx.SetIntByUid("hero_profile_" + profileInfo[i].id, isNew ? 1 : 0);
                }
            }
        }        
    }

	public static bool IsUnlockedHeroPortrait(int heroProfileId)
	{
		HeroProfileInfo heroProfileCfg = ConfigManager.inst.DB_HeroProfile.GetByImageIndex(heroProfileId);
		// Portraits absent from config or not locked count as unlocked; only locked ones consult
		// the player's unlock list.
		if (heroProfileCfg != null && heroProfileCfg.IsLocked)
		{
			return PlayerData.inst.userData.IsPortraitUnlocked(heroProfileId);
		}

		return true;
	}

    public static void UnlockHeroProfile(int heroProfileId, System.Action<bool, object> callback = null)
    {
		Hashtable postData = new Hashtable ();
		postData.Add ("uid", PlayerData.inst.uid);
		postData.Add ("portrait", heroProfileId);
		MessageHub.inst.GetPortByAction("Player:unlockPortrait").SendRequest(postData, (bool ret, object data) =>
		{
            // The callback is optional and receives the server result and data unchanged.
            if(callback != null)
            {
                callback(ret, data);
            }
		}, true);

    }
}

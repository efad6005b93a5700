/// <summary>
/// A hero profile row mapped from columns by ConfigAttribute names. Image builds the portrait name
/// from imageIndex, so 3 gives "player_portrait_3", and ImagePath prefixes "Texture/Hero/" to it.
/// IsNew and IsLocked are true only when the stored int is exactly 1, so 2 counts as false.
/// </summary>
public class HeroProfileInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "gender")]
    public string gender;

    [ConfigAttribute(Name = "initial_name")]
    public string initialName;

    [ConfigAttribute(Name = "image")]
    public int imageIndex;

    [ConfigAttribute(Name = "cost_id")]
    public int costId;

    [ConfigAttribute(Name = "cost_value")]
    public int costValue;

    [ConfigAttribute(Name = "is_new")]
    public int isNew;

    [ConfigAttribute(Name = "is_locked")]
    public int isLocked;

    public string Image
    {
        get
        {
            return "player_portrait_" + imageIndex.ToString();
        }
    }

    public string ImagePath
    {
        get
        {
            return "Texture/Hero/" + Image;
        }
    }

    public bool IsNew
    {
        get
        {
            return isNew == 1;
        }
    }

    public bool IsLocked
    {
        get
        {
            return isLocked == 1;
        }
    }
}

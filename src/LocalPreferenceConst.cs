/// <summary>
/// Preference key names: ContactData keeps recent uids under contact_list and each recent player
/// under contact_current_ plus uid.
/// </summary>
public class LocalPreferenceConst
{
	public const string contact_currents_uid_list = "contact_list";
	public const string contact_currents_user_pre = "contact_current_";
	public const string IOS_GATEWAY_URL = "ios_gateway_url";
	public const string ANDROID_GATEWAY_URL = "android_gateway_url";
	public const string SAVED_UID = "saved_uid";
}

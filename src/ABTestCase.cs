/// <summary>
/// Holds the string keys that name each A/B test case, which ABTestManager uses to map cases to
/// condition types and to look conditions up.
/// </summary>
public class ABTestCase 
{
	public const string IOS_GATEWAY = "ios_gateway";
	public const string ANDROID_GATEWAY = "android_gateway";
	public const string CONFIG_SERVER = "config_server";
	public const string PASSPORT_SERVER = "passport_server";
	public const string PAYMENT_SERVER = "payment_server";
	public const string NLP_SERVER = "nlp_server";   
	public const string NLP_HOST = "nlp_host";
}

// Stand-in for the ONE store Android billing bridge (OneStorePayAndroid): the store never answered
// with an error of its own, so its error message is empty.
public class OneStorePayAndroid
{
    private static readonly OneStorePayAndroid _instance = new OneStorePayAndroid();

    public static OneStorePayAndroid Instance
    {
        get { return _instance; }
    }

    public string NoProductListErrorMessage
    {
        get { return string.Empty; }
    }
}

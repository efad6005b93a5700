using System;
using System.Globalization;

/// <summary>Country and currency codes.</summary>
public static class GlobalizationCodeConverter
{
    /// <summary>ISO currency of a two-letter country code ("CN" gives "CNY"); "USD" when the country is unknown.</summary>
    public static string CountryCodeToCurrencyCode(string countryCode)
    {
        try
        {
            return new RegionInfo(countryCode).ISOCurrencySymbol;
        }
        catch (ArgumentException)
        {
            return "USD";
        }
    }
}

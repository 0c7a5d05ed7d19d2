// Plain stand-in for the analytics plug-in, written for this project: it sends nothing and only
// prints the hits it is given.
using System.Globalization;
using UnityEngine;

/// <summary>
/// The analytics tracker; the one instance is made on first use.
/// </summary>
public class GoogleAnalyticsV3
{
    private static GoogleAnalyticsV3 tracker;

    public static GoogleAnalyticsV3 instance
    {
        get
        {
            if (tracker == null)
            {
                tracker = new GoogleAnalyticsV3();
            }

            return tracker;
        }
    }

    /// <summary>
    /// Prints an item hit of a transaction.
    /// </summary>
    public void LogItem(string transId, string name, string sku, string category, double price, long quantity)
    {
        Debug.Log("GoogleAnalyticsV3: item hit transId=" + transId + " name=" + name + " sku=" + sku +
                  " category=" + category + " price=" + price.ToString(CultureInfo.InvariantCulture) +
                  " quantity=" + quantity.ToString(CultureInfo.InvariantCulture));
    }
}

using System.Linq;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// The app's store catalogue: one lifetime good per book for sale in the loaded scene, bought
/// through the market under the book's store identifier.
/// </summary>
public class LiveBook3dStore : IStoreAssets
{
    /// <summary>
    /// The price of every book.
    /// </summary>
    public const double BookPrice = 1.99;

    /// <summary>
    /// Gets a good for each CRInAppPurchaseIdentifier in the scene; its item id and product id
    /// are both the identifier's AppleIdentifier.
    /// </summary>
    public VirtualGood[] GetGoods()
    {
        return Object.FindObjectsOfType<CRInAppPurchaseIdentifier>()
                     .Select(x => (VirtualGood)new LifetimeVG(x.name, string.Empty, x.AppleIdentifier,
                                                              new PurchaseWithMarket(x.AppleIdentifier, BookPrice)))
                     .ToArray();
    }
}

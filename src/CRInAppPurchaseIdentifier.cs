/*
 * Loads the asset bundle that matches a store identifier from the app's persistent data folder, if
 * that file exists.
 */
using System;
using UnityEngine;
using System.IO;

public class CRInAppPurchaseIdentifier : MonoBehaviour 
{
    public string AppleIdentifier;
    public bool IsAssetBundleDownloaded;
    
    public bool LoadAssetBundle()
    {
        // Only the text after the last dot names the bundle. For example, "com.app.book1" reads
        // AssetBundles/book1.unity3d, and an identifier with no dot is used whole.
        int pointPosition = AppleIdentifier.LastIndexOf(".");
        string productId = pointPosition < 0 ? AppleIdentifier : AppleIdentifier.Substring(pointPosition + 1, AppleIdentifier.Length - 
                                                                                           pointPosition - 1);
        string bundleFilePath = Application.persistentDataPath + "/AssetBundles/" + productId + ".unity3d";
        
        if (!File.Exists(bundleFilePath))
            return false;
        
        AssetBundle assetBundle = AssetBundle.CreateFromFile(bundleFilePath);
        
        assetBundle.LoadAllAssets();
        // The loaded assets stay; the bundle itself is released so a later load of the same file
        // succeeds.
        assetBundle.Unload(false);

        return true;
    }
}

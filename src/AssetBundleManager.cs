/*
 * Finds, downloads, caches and loads asset bundles. One swappable delegate builds every remote
 * URL, pointing at a CDN, a development server or the streaming-assets folder.
 * CheckForeignManifestAndLoadBundle is the remote path: when a bundle's last successful check is
 * over a day old, it reads the platform manifest bundle to get that bundle's current hash. It
 * saves the hash and the check time in PlayerPrefs, then requests the bundle by hash so Unity's
 * cache can serve or replace it. GetBundleFromDisk always reads streaming assets instead, and Odin
 * buttons clear the cache, unload bundles or switch the data source.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[ExecuteInEditMode]
public class AssetBundleManager : MonoBehaviour
{
	/// <summary>
	/// Static initializers run in textual order, so this must stay above currentBaseUrl, which
	/// calls it.
	/// </summary>
	public static Func<string, string> selectedUrlMethod = BundleUrlCloudFront;

	static string manifestPath;
	/// <summary>
	/// An empty name yields only the base path, which is shown as the Data Source subtitle.
	/// </summary>
	public static string currentBaseUrl = selectedUrlMethod ("");

    private const string platform = "Android";

	public static string BundleUrl(string bundleName)
	{
        return selectedUrlMethod(bundleName);
	}

    public static string BundleUrlLocal(string bundleName)
	{
        return Application.streamingAssetsPath + "/AssetBundles/" + platform + "/" + bundleName;
	}

    public static string BundleUrlDevelopment(string bundleName)
    {
        return "http://dev.bundles-api.example/AssetBundles/" + platform + "/" + bundleName;
    }

    public static string BundleUrlCloudFront(string bundleName)
    {
        return "https://bundles-cdn.example/" + platform + "/" + bundleName;
	}

	/// <summary>
	/// A missing key reads as an empty string, which DateTime.Parse rejects, so a bundle that was
	/// never checked returns true. Example: a last check 30 hours ago gives 30h &gt; 24h, so the
	/// result is true.
	/// </summary>
	public static bool ItIsTimeToCheckForUpdates(string bundlename)
	{
		System.TimeSpan unitsUpdateInterval = System.TimeSpan.FromDays(1);
		DateTime lastDateChecked;
		try {
			lastDateChecked = DateTime.Parse(PlayerPrefs.GetString("Assetbundle_" + bundlename + "_last_checked_for_updates"));
		} catch (Exception e){
			Debug.Log (e.Message);
			return true;
		}
		if (DateTime.UtcNow - lastDateChecked > unitsUpdateInterval) {
			return true;
		} else {
			return false; 
		}
	}

	public void SetUpdatedLastWeek(string bundlename)
	{
		// A week back exceeds the one-day interval, which forces a manifest check on the next
		// load.
		DateTime lastCheckedDateTime = DateTime.UtcNow - TimeSpan.FromDays (7);
		PlayerPrefs.SetString ("Assetbundle_" + bundlename + "_last_checked_for_updates", lastCheckedDateTime.ToString ());
	}

	public static void SetUpdatedNow(string bundlename)
	{
		DateTime lastCheckedDateTime = DateTime.UtcNow;
		PlayerPrefs.SetString ("Assetbundle_" + bundlename + "_last_checked_for_updates", lastCheckedDateTime.ToString ());
	}

    public static Hash128 GetCachedBundleHash(string bundlename)
	{
		string key = "Assetbundle_cache_hash_" + bundlename;
        return Hash128.Parse(PlayerPrefs.GetString (key,new Hash128().ToString()));
	}

    public static void SetCachedBundleHash(string bundlename, Hash128 hash)
	{
		PlayerPrefs.SetString ("Assetbundle_cache_hash_" + bundlename, hash.ToString());
    }

    /// <summary>
    /// Errors from either request go to failureCallback with the request's error text, and thrown
    /// exceptions are left to the caller. The bundle reaches successCallback still loaded.
    /// </summary>
    public static IEnumerator CheckForeignManifestAndLoadBundle(string bundleName, bool unloadObjects, Action<AssetBundle> successCallback = null, Action<string> failureCallback = null)
    {
        Hash128 hash = AssetBundleManager.GetCachedBundleHash(bundleName);
        if (AssetBundleManager.ItIsTimeToCheckForUpdates(bundleName))
        {
            // Unity will not load two bundles with the same name, so a manifest left loaded by an
            // earlier check is unloaded first.
            if (BundleIsLoaded(platform))
            {
                UnloadBundle(platform, true);
            }
            UnityWebRequest manifestRequest = UnityWebRequestAssetBundle.GetAssetBundle(selectedUrlMethod(platform));
            yield return manifestRequest.SendWebRequest();
            if (manifestRequest.isNetworkError || manifestRequest.isHttpError)
            {
                Debug.Log("Network error while downloading manifest");
                if (failureCallback != null)
                {
                    failureCallback(manifestRequest.error);
                }
                // Returning before SetUpdatedNow keeps the old time, so the next call retries the
                // manifest.
                yield break;
            }
            AssetBundleManifest manifest = DownloadHandlerAssetBundle.GetContent(manifestRequest).LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            hash = manifest.GetAssetBundleHash(bundleName);
            AssetBundleManager.SetCachedBundleHash(bundleName, hash);
            AssetBundleManager.SetUpdatedNow(bundleName);
        }

        // Unity's cache serves the bundle when this hash is stored and downloads it otherwise; a
        // CRC of 0 skips CRC checking.
        UnityWebRequest assetBundleRequest = UnityWebRequestAssetBundle.GetAssetBundle(BundleUrl(bundleName), hash, 0);
        yield return assetBundleRequest.SendWebRequest();
        if (assetBundleRequest.isNetworkError || assetBundleRequest.isHttpError)
        {
            if (failureCallback != null)
            {
                failureCallback(assetBundleRequest.error);
            }
            yield break;
        }
        // The old copy is unloaded only after the download has succeeded, so a failed request
        // leaves it loaded.
        if (BundleIsLoaded(bundleName))
        {
            UnloadBundle(bundleName, unloadObjects);
        }
        AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(assetBundleRequest);
        Caching.ClearOtherCachedVersions(bundleName, hash);
        if (successCallback != null)
        {
            successCallback(assetBundle);
        }
    }

	//
	// Inspection
	//

	public static bool BundleIsLoaded(string bundleName)
	{
        // The manifest bundle is matched by an empty name, so the platform name maps to "".
        if (bundleName == platform)
        {
            bundleName = "";

        }
        return AssetBundle.GetAllLoadedAssetBundles().ToList().Exists(bundle => bundle.name == bundleName);
	}

    public static AssetBundle GetLoadedBundle(string bundleName)
	{
        if (bundleName == platform)
        {
            bundleName = "";
        }
        // Single throws when nothing matches, so each call path here checks BundleIsLoaded before
        // reaching it.
        return AssetBundle.GetAllLoadedAssetBundles().ToList().Single(bundle => bundle.name == bundleName);
	}

	//
	// Unloading
	//

	public static void UnloadBundle(string bundleName, bool unloadObjects)
	{
        var bundle = GetLoadedBundle(bundleName);
        if (bundle != null) {
			bundle.Unload(unloadObjects);
		}
	}

	//
	// Loading - to storage
	//
	public static AssetBundle GetBundleFromDisk(string bundleName)
	{
		if (BundleIsLoaded(bundleName)) {
			return GetLoadedBundle(bundleName);
		} else {
			return AssetBundle.LoadFromFile(BundleUrlLocal (bundleName));
		}
	}

	public AssetBundleManifest GetManifest()
	{
		return GetBundleFromDisk (platform).LoadAsset<AssetBundleManifest> ("AssetBundleManifest");
	}

	//
	// BUTTONS FOR TESTING
	//
	
	//
	// Cache
	//
	[TitleGroup("Cache")]
    [ButtonGroup("Cache/Cache")]
	public static void ClearCache()
	{
		Caching.ClearCache ();
	}

    [ButtonGroup("Cache/Cache")]
    public static void ShowCachedVersions(){
		string promoUnitBundleName = "promounits";
		List<Hash128> cachedHashs = new List<Hash128> ();
		Caching.GetCachedVersions (promoUnitBundleName, cachedHashs);
		foreach (var item in cachedHashs) {
			Debug.Log ("cached version hash: " + item);
		}
	}

	//
	// Switching datasource
	//

	[TitleGroup(title: "Data Source", boldTitle: true, horizontalLine: true, subtitle: "$currentBaseUrl")]
	[ButtonGroup("Data Source/DataSource")]
	public static void UseCDN()
	{
		// Each Use* button swaps the delegate and refreshes currentBaseUrl so the subtitle
		// follows.
		selectedUrlMethod = BundleUrlCloudFront;
		currentBaseUrl = selectedUrlMethod ("");
	}

    [ButtonGroup("Data Source/DataSource")]
    public static void UseLocal()
	{
		selectedUrlMethod = BundleUrlLocal;
		currentBaseUrl = selectedUrlMethod ("");
	}

	[ButtonGroup("Data Source/DataSource")]
	public static void UseDevelopment()
	{
		selectedUrlMethod = BundleUrlDevelopment;
		currentBaseUrl = selectedUrlMethod ("");
	}

	//
	//Unused buttons
	//
	[TitleGroup("Testing")]
    [ButtonGroup("Testing/LoadBundle")]
    public static void LoadBundleDebug()
    {
	}
	
    [ButtonGroup("Testing/Test Cache")]
    public static void TestCache()
    {
	}

    [ButtonGroup("Testing/Unload all bundles")]
    public static void UnloadAllBundles()
	{
		// Passing false keeps assets already loaded from the bundles.
		AssetBundle.UnloadAllAssetBundles (false);
	}
}

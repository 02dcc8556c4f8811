/*
 * Queues requests for game assets by category, loads each category from its asset bundle or, if no
 * bundle source is configured, from Resources, and hands every result to a caller delegate
 * together with the caller's assetInfo. Load calls add entries to assetsPendingLoad; LateUpdate
 * starts LoadPendingBundleAssetQueue, which batches the entries by BundleType, opens that type's
 * bundle through RetrieveAssetBundleWithIntegrityCheck, runs each entry's Load coroutine and
 * closes the bundle again. Only one bundle can be open at a time, because bundleDownload,
 * bundleData and bundle are shared fields that every retrieval coroutine overwrites, so these
 * coroutines must run one after another. RetrieveBundleVersionData and RetrieveAndCacheBundles
 * fill Unity's versioned cache ahead of time, and the override text files are queued after
 * caching. GameObject templates can be kept in a name-keyed pool so later requests are
 * instantiated at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// An empty AddComponentMenu path hides the component from the Add Component menu, and
/// ExecuteInEditMode makes Unity run its callbacks in the editor as well as in play mode.
/// </summary>
[AddComponentMenu("")]
[ExecuteInEditMode]
public class Loader : SingletonMonoBehavior<Loader>
{
    #region Constants and Enumerations
    /// <summary>
    /// ToString of each member builds file names and keys, so renaming a member changes them:
    /// "Gun.unity3d" locally, "Gun_Remote.unity3d" remotely, the Resources fallback folder
    /// "Gun/&lt;asset&gt;" and the digest key "Gun". Loops run from Data up to but excluding
    /// Num_Types, so None is never fetched.
    /// </summary>
    public enum BundleType
    {
        None         = 0,
        Data         = 1,
        Override     = 2,
        Bro          = 3,
        Enemy        = 4,
        Gun          = 5,
        Armor        = 6,
        Pickup       = 7,
        Item         = 8,
        Attachment   = 9,
        Special      = 10,
        DownloadableUI = 11,
        Text         = 12,
        Num_Types
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Every completion delegate receives null in place of the asset when the load fails or the
    /// type is not supported, plus the assetInfo object the caller supplied, passed back unchanged.
    /// </summary>
    public delegate void DownloadObjectCompleteDelegate(GameObject instance, object assetInfo);
    public delegate void DownloadMaterialCompleteDelegate(Material material, object assetInfo);
    public delegate void DownloadTextCompleteDelegate(TextAsset text, object assetInfo);
    public delegate void DownloadPrefabsCompleteDelegate(UnityEngine.Object[] prefabs, object assetInfo);
    #endregion

    #region Nested Classes
    [System.Serializable]
    public class BundleDetails
    {
        public string assetName;
        public BundleType bundleType;

        public BundleDetails() { }

        public void Reset()
        {
            bundleType = BundleType.None;
            assetName = string.Empty;
        }

        public void Assign(BundleDetails details)
        {
            bundleType = details.bundleType;
            assetName = details.assetName;
        }

        public bool IsValid()
        {
            // Valid only when a real type is set and the name is neither null nor empty; Reset
            // produces an invalid value.
            return bundleType != BundleType.None && assetName != null && assetName != string.Empty;
        }

        public override bool Equals(object obj)
        {
            BundleDetails dets = obj as BundleDetails;
            // Two details are equal when both asset name and bundle type match; a
            // non-BundleDetails argument compares unequal.
            return dets != null ? dets.assetName == assetName && dets.bundleType == bundleType : false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// One queued request. Load receives the open bundle, or null to read from Resources instead,
    /// and bundleRequest is set only when an asynchronous bundle load has been started.
    /// </summary>
    private abstract class BundleLoadDetails : BundleDetails
    {
        public object assetInfo;
        protected AssetBundleRequest bundleRequest;
        public abstract IEnumerator Load(AssetBundle bundle, Loader loader);
        public abstract bool IsLoadValid();
        public abstract void InvalidateLoad();
        protected BundleLoadDetails() { }

        public virtual bool IsLoadComplete()
        {
            // With no async request this reports complete. WaitForBundleLoadsToComplete starts the
            // Load coroutines first, and StartCoroutine runs each one up to its first yield, so
            // bundleRequest is already assigned by the time it is polled.
            return bundleRequest != null ? bundleRequest.isDone : true;
        }
    }

    private class BundleObjectLoadDetails : BundleLoadDetails
    {
        public DownloadObjectCompleteDelegate objectDelegate;
        public bool cacheObject;

        public BundleObjectLoadDetails() { }

        /// <summary>
        /// Instantiates a copy of the loaded template, lets the overrides adjust that copy, caches
        /// the template (not the copy) if requested, and passes the copy to the delegate. Without a
        /// bundle the path is "&lt;Type&gt;/&lt;name&gt;", e.g. Gun and "Rifle" give Resources path
        /// "Gun/Rifle".
        /// </summary>
        public override IEnumerator Load(AssetBundle bundle, Loader loader)
        {
            GameObject bundleObj = null;
            if (bundle != null)
            {
                bundleRequest = bundle.LoadAsync(assetName, typeof(GameObject));
                yield return bundleRequest;
                bundleObj = bundleRequest.asset as GameObject;
            }
            else
            {
                // No bundle, load normal asset... be sure to include the bundle name, as the name of the asset name in the 'normal place'
                string assetPath = bundleType.ToString() + "/" + assetName;
                bundleObj = loader.LoadObject(assetPath) as GameObject;
            }

            if (bundleObj != null)
            {
                GameObject go = loader.InstantiateObject(bundleObj) as GameObject;
                loader.ProcessAsset(assetName, bundleType.ToString(), go);

                if (cacheObject)
                {
                    loader.AddObjectToCache(assetName, bundleObj);
                }

                if (objectDelegate != null)
                {
                    objectDelegate(go, assetInfo);
                }
                else
                {
                    // A null delegate means the request was cancelled after queuing, so the new
                    // instance is destroyed; overrides and caching have still been applied.
                    loader.DestroyObject(go);
                }
            }
            else if (objectDelegate != null)
            {
                objectDelegate(null, assetInfo);
            }
        }

        public override bool IsLoadValid()
        {
            return objectDelegate != null;
        }

        public override void InvalidateLoad()
        {
            objectDelegate = null;
        }
    }

    private class BundleMaterialLoadDetails : BundleLoadDetails
    {
        public DownloadMaterialCompleteDelegate materialDelegate;

        public BundleMaterialLoadDetails() { }

        public override IEnumerator Load(AssetBundle bundle, Loader loader)
        {
            Material bundleObj = null;
            if (bundle != null)
            {
                // The asset is requested as a plain Object and cast afterwards, so an asset of
                // another type under this name is reported to the delegate as null.
                bundleRequest = bundle.LoadAsync(assetName, typeof(UnityEngine.Object));
                yield return bundleRequest;
                bundleObj = bundleRequest.asset as Material;
            }
            else
            {
                // No bundle, load normal asset... be sure to include the bundle name, as the name of the asset name in the 'normal place'
                string assetPath = bundleType.ToString() + "/" + assetName;
                bundleObj = loader.LoadObject(assetPath) as Material;
            }

            // Unity's implicit bool conversion is false both for null and for a destroyed object,
            // so either case reports null.
            if (bundleObj)
            {
                if (materialDelegate != null)
                {
                    materialDelegate(bundleObj, assetInfo);
                }
            }
            else if (materialDelegate != null)
            {
                materialDelegate(null, assetInfo);
            }
        }

        public override bool IsLoadValid()
        {
            return materialDelegate != null;
        }

        public override void InvalidateLoad()
        {
            materialDelegate = null;
        }
    }

    private class BundleTextLoadDetails : BundleLoadDetails
    {
        public DownloadTextCompleteDelegate textDelegate;

        public BundleTextLoadDetails() { }

        /// <summary>
        /// Same flow as the material load but typed as TextAsset; it is used for the Data, Override
        /// and Text categories.
        /// </summary>
        public override IEnumerator Load(AssetBundle bundle, Loader loader)
        {
            TextAsset bundleObj = null;
            if (bundle != null)
            {
                bundleRequest = bundle.LoadAsync(assetName, typeof(TextAsset));
                yield return bundleRequest;
                bundleObj = bundleRequest.asset as TextAsset;
            }
            else
            {
                // No bundle, load normal asset... be sure to include the bundle name, as the name of the asset name in the 'normal place'
                string assetPath = bundleType.ToString() + "/" + assetName;
                bundleObj = loader.LoadObject(assetPath) as TextAsset;
            }

            if (bundleObj)
            {
                if (textDelegate != null)
                {
                    textDelegate(bundleObj, assetInfo);
                }
            }
            else if (textDelegate != null)
            {
                textDelegate(null, assetInfo);
            }
        }

        public override bool IsLoadValid()
        {
            return textDelegate != null;
        }

        public override void InvalidateLoad()
        {
            textDelegate = null;
        }
    }

    private class BundlePrefabLoadDetails : BundleLoadDetails
    {
        public DownloadPrefabsCompleteDelegate prefabDelegate;
        public System.Type prefabObjType;

        public BundlePrefabLoadDetails() { }

        /// <summary>
        /// A null or empty asset name selects every asset of prefabObjType in the bundle, and with
        /// no bundle the delegate then receives a null array. A named asset that is missing from
        /// the bundle, or requested without a bundle, falls back to Resources and is passed as a
        /// one-element array that may hold null.
        /// </summary>
        public override IEnumerator Load(AssetBundle bundle, Loader loader)
        {
            if (string.IsNullOrEmpty(this.assetName))
            {
                // Underlying Unity bug, need to also specify a type for the array of prefabs.
                UnityEngine.Object[] prefabs = (bundle != null) ? bundle.LoadAll(prefabObjType) : null;
                if (prefabDelegate != null)
                {
                    prefabDelegate(prefabs, assetInfo);
                }
            }
            else
            {
                if (bundle != null)
                {
                    bundleRequest = bundle.LoadAsync(this.assetName, typeof(UnityEngine.Object));
                    yield return bundleRequest;
                }

                if ((bundleRequest != null) && (bundleRequest.asset != null))
                {
                    if (prefabDelegate != null)
                    {
                        prefabDelegate(new UnityEngine.Object[] { bundleRequest.asset }, assetInfo);
                    }
                }
                else
                {
                    // No bundle, load normal asset... be sure to include the bundle name, as the name of the asset name in the 'normal place'
                    string assetPath = bundleType.ToString() + "/" + this.assetName;
                    UnityEngine.Object bundleObj = loader.LoadObject(assetPath);
                    if (prefabDelegate != null)
                    {
                        prefabDelegate(new UnityEngine.Object[] { bundleObj }, assetInfo);
                    }
                }
            }
        }

        public override bool IsLoadValid()
        {
            return prefabDelegate != null;
        }

        public override void InvalidateLoad()
        {
            prefabDelegate = null;
        }
    }
    #endregion

    #region Fields

    /// <summary>
    /// Receives the override text files and adjusts every GameObject instantiated through the
    /// bundle object path.
    /// </summary>
    private AssetOverrides              overrides;

    /// <summary>
    /// Guard for LoadOverrides so the override files are queued once; RetrieveAndCacheBundles
    /// clears it to queue them again after each refresh.
    /// </summary>
    private bool                        overrideLoad;

    /// <summary>
    /// Asset names loaded as BundleType.Override text, each handed to the overrides object.
    /// </summary>
    public string[]                     OverrideFiles = { "bromisc_override", "enemymisc_override", "enemypickupspawn_override" };

    /// <summary>
    /// True while a bundle is being fetched; it also makes IsBusy report true.
    /// </summary>
    private bool                        retrievingAssetBundle;

    /// <summary>
    /// Entries are removed only after their load has run or been skipped, so NumAssetsPendingLoad
    /// counts loads in progress as well as waiting ones.
    /// </summary>
    private List<BundleLoadDetails>     assetsPendingLoad = new List<BundleLoadDetails>();

    /// <summary>
    /// Prevents LateUpdate from starting a second queue coroutine while one is still running.
    /// </summary>
    private bool                        loadingQueuedBundleAssets;
    private bool                        pauseAutomaticBundleLoading;

    private BundleVersioning            bundleVersioning;
    private bool                        bundleRefreshRequested;
    private bool                        bundleUpdatesAvailable;

    /// <summary>
    /// State of the single open bundle: the WWW download of the outer bundle, its main TextAsset
    /// whose bytes are an inner bundle, and the inner bundle created from those bytes.
    /// </summary>
    private WWW                         bundleDownload;
    private TextAsset                   bundleData;
    private AssetBundle                 bundle;

    /// <summary>
    /// File name of the digest store, kept under Application.temporaryCachePath.
    /// </summary>
    private static readonly string      BundleIntegrityFileName = "AssetBundleDigest.txt";

    /// <summary>
    /// PlayerPrefs key that receives Time.realtimeSinceStartup when RetrieveAndCacheBundles
    /// finishes.
    /// </summary>
    public static readonly string       BundleUpdateTimePrefsKey    = "bundleUpdateTime";

    // Asset Instance Pooling
    private List<string>                cachedAssetName             = new List<string>();
    /// <summary>
    /// Parallel to cachedAssetName: index i of one list matches index i of the other, so entries
    /// are always added and removed in pairs.
    /// </summary>
    private List<GameObject>            cachedAssetObject           = new List<GameObject>();
    /// <summary>
    /// Set by RetrieveAssetBundleWithIntegrityCheck and read afterwards by RetrieveAndCacheBundles.
    /// </summary>
    private bool                        bundleIntegrityFailure;

    public static byte                  instantiateOnAccess;

    #endregion

    #region Properties
    /// <summary>
    /// Busy while a bundle is being fetched or any request is still queued or in progress.
    /// </summary>
    public bool IsBusy                      { get { return retrievingAssetBundle || assetsPendingLoad.Count > 0; } }
    public int  NumAssetsPendingLoad        { get { return assetsPendingLoad.Count; } }
    public bool RetrievingAssetBundle       { get { return retrievingAssetBundle; } }
    public bool LoadingQueuedBundleAssets   { get { return loadingQueuedBundleAssets; } }
    public bool PauseAutomaticBundleLoading { get { return pauseAutomaticBundleLoading; } 
                                              set { pauseAutomaticBundleLoading = value; } }
    public BundleVersioning BundleVersionData               { get { return bundleVersioning; } }
    public bool                         BundleRefreshRequested { get { return bundleRefreshRequested; } set { bundleRefreshRequested = value; } }
    public bool                         BundleUpdatesAvailable { get { return bundleUpdatesAvailable; } }
    #endregion

    #region Unsorted
    // Start is called just after any of the Awake() calls
    private void Start()
    {
        // Both helpers are null until Start runs, so version retrieval and queue processing must
        // not be used before then; DontDestroyOnLoad keeps the loader and its queue alive across
        // scene changes.
        bundleVersioning = new BundleVersioning();
        overrides = new AssetOverrides();
        DontDestroyOnLoad(this);
    }

    private void LateUpdate()
    {
        // Runs once per frame and starts a queue pass only when it is not paused, no pass is
        // running and requests are waiting.
        if (pauseAutomaticBundleLoading == false)
        {
            if ((loadingQueuedBundleAssets == false) && (NumAssetsPendingLoad > 0))
            {
                StartCoroutine(LoadPendingBundleAssetQueue());
            }
        }
    }

    // OnDestroy called on any objects in the scene once:
    // 1.  If the scene is reloaded, or any scene changed...
    private void OnDestroy()
    {
        // Unloads the open bundle along with any objects loaded from it.
        CloseOpenBundle(true);
    }

    /// <summary>
    /// Instantiate names copies "&lt;name&gt;(Clone)"; removing from the first "(Clone)" onward
    /// turns "Rifle(Clone)" back into "Rifle", and drops anything after that marker as well.
    /// </summary>
    public UnityEngine.Object InstantiateObject(UnityEngine.Object template)
    {
        UnityEngine.Object container = Instantiate(template);
        if (container.name.Contains("(Clone)"))
        {
            container.name = container.name.Remove(container.name.IndexOf("(Clone)"));
        }

        return container;
    }

    /// <summary>
    /// Retrieves the status of the asset bundles in the cache collection.  Sets BundleUpdatesAvailable if a bundle
    /// requires refresh from the site or a previous retrieval failed.
    /// Should be called before retrieving asset bundles, and during loading status update
    /// </summary>
    /// <returns></returns>
    public IEnumerator RetrieveBundleVersionData()
    {
        // After the server data arrives, the loop stops at the first type that has a recorded
        // retrieval error, or whose configured bundle version is not in Unity's cache; types with
        // a default source are skipped.
        yield return StartCoroutine(bundleVersioning.LoadFromServer());

        bundleRefreshRequested = false;
        bundleUpdatesAvailable = false;
        for (BundleType bundleType = BundleType.Data; bundleType < BundleType.Num_Types; ++bundleType)
        {
            if (bundleVersioning.GetBundleRetrievalErrorState(bundleType) == true)
            {
                bundleUpdatesAvailable = true;
                break;
            }
            else if (bundleVersioning.GetBundleSource(bundleType, false) != default(BundleVersioning.Source))
            {
                int version = BundleVersioning.DefaultLocalVersion;
                // Errors are disregarded here so the URL and version are those of the configured
                // source, not of a fallback.
                string URL = GetSourceBundleURL(bundleType, out version, false, true);
                if (!Caching.IsVersionCached(URL, version))
                {
                    bundleUpdatesAvailable = true;
                    break;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Downloads every type that has a bundle source into Unity's cache and checks its integrity.
    /// After the first remote failure, a local cached failure that cleaned the cache, or an
    /// integrity failure, the loop restarts once from Data so that each type is fetched again with
    /// the source GetBundleSource now reports. The override text files are queued at the end.
    /// </summary>
    public IEnumerator RetrieveAndCacheBundles()
    {
        bool fail = false;
        int version = BundleVersioning.DefaultLocalVersion;
        retrievingAssetBundle = true;

        // Don't want to clear anything out, Remote if it fails will fall back on Local.
        for (BundleType bundleType = BundleType.Data; bundleType < BundleType.Num_Types; ++bundleType)
        {
            bundleVersioning.ClearBundleRetrievalErrorState(bundleType);
        }

        for ( BundleType bundleType = BundleType.Data; bundleType < BundleType.Num_Types; ++bundleType)
        {
            BundleVersioning.Source bundleSource = bundleVersioning.GetBundleSource(bundleType, true);
            if (bundleSource == default(BundleVersioning.Source))
            {
                continue;
            }

            string URL = GetSourceBundleURL(bundleType, out version, false, false);

            bool cacheStatus = Caching.IsVersionCached(URL, version);
            if (Debug.isDebugBuild)
            {
                Globals.Print("[LOADER] Retrieving asset bundle " + bundleType + "  Source: " + bundleSource.ToString() + "  Cached: " + cacheStatus);
            }

            // A remote source with no network counts as an error without attempting the download.
            bool error = bundleSource == BundleVersioning.Source.Remote && !NativeUtils.IsNetworkAvailable();

            // This function has to be here, having it as a subroutine pretty much screws everything up.
            if (!error)
            {
                yield return StartCoroutine(RetrieveAssetBundleWithIntegrityCheck(bundleType, URL, version));
                // Close the bundle so that you can open a new one
                if (bundle == null)
                {
                    error = true;
                }
                // Unloading everything is fine here because this pass only fills the cache and
                // keeps no loaded objects.
                CloseOpenBundle(true);
            }

            if (error)
            {
                bundleVersioning.SetBundleRetrievalErrorState(bundleType, bundleSource);
                if (bundleSource == BundleVersioning.Source.Remote)
                {
                    // Failed on the remote: mark every remote bundle as failed so they fall back to local sources.
                    for (bundleType = BundleType.Data; bundleType < BundleType.Num_Types; ++bundleType)
                    {
                        if (bundleVersioning.GetBundleSource(bundleType, true) == BundleVersioning.Source.Remote)
                        {
                            bundleVersioning.SetBundleRetrievalErrorState(bundleType, bundleSource);
                        }
                    }

                    // Setting bundleType to None makes the loop increment restart at Data; fail
                    // limits this to one restart, so repeated failures cannot loop forever.
                    if (fail == false)
                    {
                        // Cleaning handles all bundle types.
                        bundleType = BundleType.None;
                        fail = true;
                    }
                }
                else if (bundleSource == BundleVersioning.Source.Local && cacheStatus == true)
                {
                    // CleanCache empties the whole bundle cache, so every type has to be fetched
                    // again, which is why the loop restarts.
                    if (!Caching.CleanCache())
                    {
                        Globals.Print("[LOADER] Call to CleanCache failed.");
                    }

                    if (fail == false)
                    {
                        // Cleaning handles all bundle types.
                        bundleType = BundleType.None;
                        fail = true;
                    }
                }
            }
            else if (bundleIntegrityFailure == true && fail == false)
            {
                // An integrity failure already caused a cache clean and re-download inside the
                // check, so the remaining types are fetched again from Data once.
                bundleType = BundleType.None;
                fail = true;
            }
        }

        retrievingAssetBundle = false;

        // Clearing the guard makes LoadOverrides queue the override files again against the
        // refreshed bundles.
        overrideLoad = false;
        LoadOverrides();

        PlayerPrefs.SetFloat(BundleUpdateTimePrefsKey, Time.realtimeSinceStartup);
    }

    /// <summary>
    /// Opens and immediately closes each type except Item using cached or local URLs only, so no
    /// uncached remote version is downloaded; each open still runs the integrity check, and each
    /// close unloads all of the bundle's data.
    /// </summary>
    public IEnumerator UnloadAllAssetBundleAssets()
    {
        retrievingAssetBundle = true;

        int version = 1;

        for (BundleType bundleType = BundleType.Data; bundleType < BundleType.Num_Types; ++bundleType)
        {
            if (bundleType == BundleType.Item)
            {
                continue;
            }
            string URL = GetSourceBundleURL(bundleType, out version, true, false);
            yield return StartCoroutine(RetrieveAssetBundleWithIntegrityCheck(bundleType, URL, version));

            Globals.Print("[LOADER] Retrieving asset bundle " + bundleType + " for Update.");

            // Close the bundle so that you can open a new one
            if (bundle != null)
            {
                CloseOpenBundle(true);
            }
        }

        retrievingAssetBundle = false;

        yield break;
    }

    /// <summary>
    /// The second argument to GetBundleSource and GetBundleVersion is the negation of
    /// disregardBundleErrors. Example: Gun with a remote source at version 7 that is not cached
    /// gives the remote URL, or the local path when cachedOrLocalOnly is true. A source that is
    /// neither Remote nor Local yields an empty string.
    /// </summary>
    private string GetSourceBundleURL(BundleType bundleType, out int version, bool cachedOrLocalOnly, bool disregardBundleErrors)
    {
        string URL = string.Empty;
        BundleVersioning.Source bundleSrc = bundleVersioning.GetBundleSource(bundleType, !disregardBundleErrors);
        version = bundleVersioning.GetBundleVersion(bundleType, !disregardBundleErrors);
        
        if (bundleSrc == BundleVersioning.Source.Remote)
        {
            URL = GetBundlePathRemote(bundleType, version);
        }
        else if (bundleSrc == BundleVersioning.Source.Local)
        {
            URL = GetBundlePathLocal(bundleType);
        }

        if (bundleSrc == BundleVersioning.Source.Remote && !Caching.IsVersionCached(URL, version) && cachedOrLocalOnly == true)
        {
            URL = GetBundlePathLocal(bundleType);
        }

        return URL;
    }

    /// <summary>
    /// Builds the AppConfig base URL, then the version, a slash and "&lt;Type&gt;_Remote.unity3d";
    /// e.g. version 7 of Gun ends in "7/Gun_Remote.unity3d", so each version has its own URL.
    /// </summary>
    private string GetBundlePathRemote(BundleType bundleType, int version)
    {
        string pathName = string.Empty;

        pathName += AppConfig.GetBundleURLCloudFront();

        pathName += version;
        pathName += "/";

        // Append the _Remote.unity3d suffix
        pathName += bundleType.ToString() + "_Remote.unity3d";

        return (pathName);
    }

    /// <summary>
    /// On Android, iPhone, OSX and Windows players this gives
    /// "&lt;streamingAssetsPath&gt;/AssetBundles/&lt;Type&gt;.unity3d"; on any other platform it is
    /// only "&lt;Type&gt;.unity3d" with no directory.
    /// </summary>
    private string GetBundlePathLocal(BundleType bundleType)
    {
        string pathName = string.Empty;

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                {
                    pathName += Application.streamingAssetsPath;
                    pathName += "/AssetBundles/";
                    break;

                }
            case RuntimePlatform.IPhonePlayer:
                {
                    pathName += Application.streamingAssetsPath;
                    pathName += "/AssetBundles/";
                    break;
                }
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
                {
                    pathName += Application.streamingAssetsPath;
                    pathName += "/AssetBundles/";
                    break;
                }
            default:
                {
                    break;
                }
        }

        pathName += bundleType.ToString() + ".unity3d";

        return (pathName);
    }

    public void DestroyObject(UnityEngine.Object instance)
    {
        Destroy(instance);
    }

    /// <summary>
    /// Synchronous Resources lookup by path; the nested Load coroutines use it when no bundle is
    /// open.
    /// </summary>
    public UnityEngine.Object LoadObject(string assetPath)
    {
        return Resources.Load(assetPath);
    }

    public void UnloadObject(UnityEngine.Object assetToUnload)
    {
        Resources.UnloadAsset(assetToUnload);
    }

    /// <summary>
    /// Synchronous load. A pooled template with this name is instantiated first; otherwise the
    /// asset is loaded from Resources and instantiated, and when caching is requested that new
    /// instance itself is pooled as the template for later copies.
    /// </summary>
    public GameObject LoadObject(string assetName, bool cacheObject)
    {
        GameObject go = InstantiateObjectFromCache(assetName);
        if (go != null)
        {
            return go;
        }

        go = InstantiateObject(Resources.Load(assetName)) as GameObject;
        if (go && cacheObject)
        {
            AddObjectToCache(assetName, go);
        }

       return go;
    }

    /// <summary>
    /// For the nine object categories, a pool hit calls the delegate right away and returns the
    /// instance; a miss queues a request and returns null, and the delegate runs later. Any other
    /// type, such as Data or Text, calls the delegate with null at once. The hit and unsupported
    /// paths call the delegate directly, so it must not be null there.
    /// </summary>
    public GameObject LoadObject(string assetName, BundleType bundleType, DownloadObjectCompleteDelegate downloadCompleteDel, bool cacheObject, object assetInfo)
    {
        GameObject go = null;

        switch (bundleType)
        {
            case BundleType.Bro:
            case BundleType.Enemy:
            case BundleType.Gun:
            case BundleType.Armor:
            case BundleType.Pickup:
            case BundleType.Item:
            case BundleType.Attachment:
            case BundleType.Special:
            case BundleType.DownloadableUI:
                go = InstantiateObjectFromCache(assetName);
                if (go != null)
                {
                    downloadCompleteDel(go, assetInfo);
                    return go;
                }
                else
                {
                    BundleObjectLoadDetails loadDetails = new BundleObjectLoadDetails();
                    loadDetails.assetName = assetName;
                    loadDetails.bundleType = bundleType;
                    loadDetails.objectDelegate = downloadCompleteDel;
                    loadDetails.cacheObject = cacheObject;
                    loadDetails.assetInfo = assetInfo;
                    assetsPendingLoad.Add(loadDetails);
                }
                break;
            
            default:
            {
                downloadCompleteDel(null, assetInfo);
            }
            break;
        }

        return null;
    }

    public GameObject LoadObject(string assetName, BundleType bundleType, DownloadObjectCompleteDelegate downloadCompleteDel, bool cacheObject)
    {
        return LoadObject(assetName, bundleType, downloadCompleteDel, cacheObject, null);
    }

    public GameObject LoadObject(BundleDetails bundleDetails, DownloadObjectCompleteDelegate downloadCompleteDel, bool cacheObject, object assetInfo)
    {
        GameObject go = null;
        // A null details object returns null without calling the delegate, while an empty name
        // reports null through the delegate.
        if (bundleDetails != null)
        {
            if (bundleDetails.assetName != string.Empty)
            {
                go = LoadObject(bundleDetails.assetName, bundleDetails.bundleType, downloadCompleteDel, cacheObject, assetInfo);
            }
            else
            {
                downloadCompleteDel(null, assetInfo);
            }
        }

        return go;
    }

    public GameObject LoadObject(BundleDetails bundleDetails, DownloadObjectCompleteDelegate downloadCompleteDel, bool cacheObject)
    {
        return LoadObject(bundleDetails, downloadCompleteDel, cacheObject, null);
    }

    /// <summary>
    /// Returns the text of a Resources TextAsset, or null when none is found at that path.
    /// </summary>
    public string LoadText(string assetName)
    {
        TextAsset textAsset = Resources.Load(assetName) as TextAsset;

        if (textAsset)
        {
            return textAsset.text;
        }

        return null;
    }

    /// <summary>
    /// Only Data, Override and Text are queued; the return value is always null and the text
    /// arrives through the delegate.
    /// </summary>
    public string LoadText(string assetName, BundleType bundleType, DownloadTextCompleteDelegate downloadCompleteDel, object assetInfo)
    {
        switch (bundleType)
        {
            case BundleType.Data:
            case BundleType.Override:
            case BundleType.Text:
                {
                    BundleTextLoadDetails loadDetails = new BundleTextLoadDetails();
                    loadDetails.assetName = assetName;
                    loadDetails.bundleType = bundleType;
                    loadDetails.textDelegate = downloadCompleteDel;
                    loadDetails.assetInfo = assetInfo;
                    assetsPendingLoad.Add(loadDetails);
                }
                break;

            default:
            {
                downloadCompleteDel(null, assetInfo);
            }
            break;
        }

        return null;
    }

    public string LoadText(string assetName, BundleType bundleType, DownloadTextCompleteDelegate downloadCompleteDel)
    {
        return LoadText(assetName, bundleType, downloadCompleteDel, null);
    }

    public string LoadText(BundleDetails bundleDetails, DownloadTextCompleteDelegate downloadCompleteDel, object assetInfo)
    {
        if (bundleDetails.assetName != string.Empty)
        {
            return LoadText(bundleDetails.assetName, bundleDetails.bundleType, downloadCompleteDel, assetInfo);
        }

        downloadCompleteDel(null, assetInfo);
        return null;
    }

    public string LoadText(BundleDetails bundleDetails, DownloadTextCompleteDelegate downloadCompleteDel)
    {
        // Unlike the overload above, this does not check for an empty name, so an empty name is
        // queued as it is.
        return LoadText(bundleDetails.assetName, bundleDetails.bundleType, downloadCompleteDel, null);
    }

    /// <summary>
    /// Plain concatenation, so path must end with a separator, e.g. "/data/" + "a.txt"; returns
    /// null when the file does not exist.
    /// </summary>
    public string LoadTextFromPath(string filename, string path)
    {
        string file = path + filename;
        string text = null;

        if (File.Exists(file))
        {
            StreamReader reader = new StreamReader(file);
            text = reader.ReadToEnd();
            reader.Close();
        }

        return text;
    }

    /// <summary>
    /// Queues material loads for the same nine object categories; other types get a null material
    /// at once.
    /// </summary>
    public void LoadMaterial(string assetName, BundleType bundleType, DownloadMaterialCompleteDelegate downloadCompleteDel, object assetInfo)
    {
        switch (bundleType)
        {
            case BundleType.Bro:
            case BundleType.Enemy:
            case BundleType.Gun:
            case BundleType.Armor:
            case BundleType.Pickup:
            case BundleType.Item:
            case BundleType.Attachment:
            case BundleType.Special:
            case BundleType.DownloadableUI:
                {
                    BundleMaterialLoadDetails loadDetails = new BundleMaterialLoadDetails();
                    loadDetails.assetName = assetName;
                    loadDetails.bundleType = bundleType;
                    loadDetails.materialDelegate = downloadCompleteDel;
                    loadDetails.assetInfo = assetInfo;
                    assetsPendingLoad.Add(loadDetails);
                }
                break;

            default:
            {
                downloadCompleteDel(null, assetInfo);
            }
            break;
        }
    }

    /// <summary>
    /// A null or empty assetName makes the queued request load every asset of prefabType from the
    /// bundle.
    /// </summary>
    public void LoadPrefab(string assetName, BundleType bundleType, System.Type prefabType, DownloadPrefabsCompleteDelegate downloadCompleteDel, object assetInfo)
    {
        switch (bundleType)
        {
            case BundleType.Bro:
            case BundleType.Enemy:
            case BundleType.Gun:
            case BundleType.Armor:
            case BundleType.Pickup:
            case BundleType.Item:
            case BundleType.Attachment:
            case BundleType.Special:
            case BundleType.DownloadableUI:
                {
                    BundlePrefabLoadDetails loadDetails = new BundlePrefabLoadDetails();
                    loadDetails.assetName      = assetName;
                    loadDetails.bundleType     = bundleType;
                    loadDetails.prefabObjType  = prefabType;
                    loadDetails.prefabDelegate = downloadCompleteDel;
                    loadDetails.assetInfo      = assetInfo;
                    assetsPendingLoad.Add(loadDetails);
                }
                break;

            default:
                {
                    downloadCompleteDel(null, assetInfo);
                }
                break;
        }
    }

	/// <summary>
	/// No category check is made here; the null asset name always selects the load-everything path
	/// of the prefab request.
	/// </summary>
	public void LoadAllPrefabs( BundleType bundleType, System.Type prefabType, DownloadPrefabsCompleteDelegate downloadCompleteDel, object assetInfo )
	{
		BundlePrefabLoadDetails loadDetails = new BundlePrefabLoadDetails();
		loadDetails.assetName = null;
		loadDetails.bundleType = bundleType;
		loadDetails.prefabObjType  = prefabType;
		loadDetails.prefabDelegate = downloadCompleteDel;
		loadDetails.assetInfo = assetInfo;
		assetsPendingLoad.Add( loadDetails );
	}

    /// <summary>
    /// Clears the delegate on every queued object request that uses an equal delegate, meaning the
    /// same target and method. The entry stays in the queue until a pass drops it as invalid, or,
    /// if its load is already running, the instance is destroyed.
    /// </summary>
    public void Cancel(DownloadObjectCompleteDelegate downloadCompleteDel)
    {
        foreach (BundleLoadDetails details in assetsPendingLoad)
        {
            BundleObjectLoadDetails objectDetails = details as BundleObjectLoadDetails;
            if (objectDetails != null && objectDetails.objectDelegate == downloadCompleteDel)
            {
                objectDetails.InvalidateLoad();
            }
        }
    }

    public void Cancel(DownloadTextCompleteDelegate downloadCompleteDel)
    {
        foreach (BundleLoadDetails details in assetsPendingLoad)
        {
            BundleTextLoadDetails textDetails = details as BundleTextLoadDetails;
            if (textDetails != null && textDetails.textDelegate == downloadCompleteDel)
            {
                textDetails.InvalidateLoad();
            }
        }
    }

    public void Cancel(DownloadPrefabsCompleteDelegate downloadCompleteDel)
    {
        foreach (BundleLoadDetails details in assetsPendingLoad)
        {
            BundlePrefabLoadDetails prefabDetails = details as BundlePrefabLoadDetails;
            if (prefabDetails != null && prefabDetails.prefabDelegate == downloadCompleteDel)
            {
                prefabDetails.InvalidateLoad();
            }
        }
    }

    /// <summary>
    /// Works on a snapshot, so requests added during a pass wait for the next one. It takes the
    /// first entry, drops it if cancelled, gathers every entry of the same type into a batch and
    /// loads that batch. Example: [Gun a, Bro b, Gun c] loads Gun [a, c] with one bundle open, then
    /// Bro [b].
    /// </summary>
    private IEnumerator LoadPendingBundleAssetQueue()
    {
        loadingQueuedBundleAssets = true;

        List<BundleLoadDetails> pendingList = new List<BundleLoadDetails>();
        foreach (BundleLoadDetails loadDetails in assetsPendingLoad)
        {
            pendingList.Add(loadDetails);
        }

        // Retrieve assets from bundled resources
        while (pendingList.Count > 0)
        {
            BundleLoadDetails loadDetails = pendingList[0];

            if (!loadDetails.IsLoadValid())
            {
                pendingList.RemoveAt(0);
                assetsPendingLoad.Remove(loadDetails);
                continue;
            }

            List<BundleLoadDetails> loadList = new List<BundleLoadDetails>();
            for (int i = 0; i < pendingList.Count; ++i)
            {
                if (assetsPendingLoad[i].bundleType == loadDetails.bundleType)
                {
                    loadList.Add(pendingList[i]);
                }
            }

            foreach (BundleLoadDetails assetToLoad in loadList)
            {
                pendingList.Remove(assetToLoad);
            }

            // A default source means no bundle is configured for this type, so the batch is read
            // from Resources.
            if (bundleVersioning.GetBundleSource(loadDetails.bundleType, true) == default(BundleVersioning.Source))
            {
                yield return StartCoroutine(RetrieveResourceAssets(loadDetails.bundleType, loadList));
            }
            else
            {
                yield return StartCoroutine(RetrieveAssetBundleAssets(loadDetails.bundleType, loadList));
            }

            // Be sure to remove them after they are done.
            foreach (BundleLoadDetails assetToLoad in loadList)
            {
                assetsPendingLoad.Remove(assetToLoad);
            }
        }

        loadingQueuedBundleAssets = false;
    }

    /// <summary>
    /// Loads run one after another, with an extra frame between them.
    /// </summary>
    private IEnumerator RetrieveResourceAssets(BundleType bundleType, List<BundleLoadDetails> assetsToLoad)
    {
        foreach (BundleLoadDetails loadDetails in assetsToLoad)
        {
            if (loadDetails.IsLoadValid())
            {
                // No asset bundle, load normal instead
                yield return StartCoroutine(loadDetails.Load(null, this));
                yield return null;
            }
        }
    }

    /// <summary>
    /// Opens the bundle from a cached or local URL, starts every valid load at the same time, then
    /// waits for them all. If the bundle fails to open, the batch's delegates are not called.
    /// Closing with false keeps objects already loaded from the bundle usable.
    /// </summary>
    private IEnumerator RetrieveAssetBundleAssets(BundleType bundleType, List<BundleLoadDetails> assetsToLoad)
    {
        int version = 1;
        string URL = GetSourceBundleURL(bundleType, out version, true, false);

        yield return StartCoroutine(RetrieveAssetBundleWithIntegrityCheck(bundleType, URL, version));

        if (this.bundle != null)
        {
            foreach (BundleLoadDetails loadDetails in assetsToLoad)
            {
                if (loadDetails.IsLoadValid())
                {
                    StartCoroutine(loadDetails.Load(bundle, this));
                }
            }

            yield return StartCoroutine(WaitForBundleLoadsToComplete(assetsToLoad));
        }
        CloseOpenBundle(false);
    }

    /// <summary>
    /// A URL and version that were not already cached count as new data, so its digest is recorded;
    /// cached data is checked against the stored digest. On failure the whole cache is cleaned and
    /// the bundle fetched again, its digest is recorded and the result is ignored, while
    /// bundleIntegrityFailure stays true for the caller.
    /// </summary>
    private IEnumerator RetrieveAssetBundleWithIntegrityCheck(BundleType bundleType, string URL, int version)
    {
        this.bundleIntegrityFailure = false;

        bool cacheStatus = Caching.IsVersionCached(URL, version);

        yield return StartCoroutine(RetrieveAssetBundle(bundleType, URL, version));


        if (this.bundleData != null)
        {
            this.bundleIntegrityFailure = !VerifyAssetBundleCacheIntegrity(bundleType, URL, version, bundleData.bytes, !cacheStatus);
        }

        if (this.bundleIntegrityFailure)
        {
            CloseOpenBundle(true);

            if (!Caching.CleanCache())
            {
                Globals.Print("[LOADER] Call to CleanCache failed.");
            }
            yield return StartCoroutine(RetrieveAssetBundle(bundleType, URL, version));
            VerifyAssetBundleCacheIntegrity(bundleType, URL, version, (this.bundleData != null) ? this.bundleData.bytes : null, true);

            Globals.Print("[LOADER] Asset bundle integrity re-checked. New file.");
        }

        // Only the outer download and its TextAsset are released here; the inner bundle stays open
        // for the caller.
        CloseOpenExternalBundle();
    }

    private IEnumerator RetrieveAssetBundle(BundleType bundleType, string URL, int version)
    {
        // The outer bundle comes from Unity's versioned cache or a download; if version 0 fails,
        // one retry is made with version 1.
        bundleDownload = WWW.LoadFromCacheOrDownload(URL, version);
        retrievingAssetBundle = true;

        yield return bundleDownload;

        if (bundleDownload.error != null && version == 0)
        {
            bundleDownload = WWW.LoadFromCacheOrDownload(URL, 1);
            yield return bundleDownload;
        }

        if (bundleDownload.error != null)
        {
            Globals.Print(string.Format("[LOADER] Asset Bundle {0} Could not be loaded: ({1})", bundleType.ToString(), bundleDownload.error));
        }
        else if (bundleDownload.assetBundle != null)
        {
            // This is the asset that contains the asset data
            if (bundleDownload.assetBundle.mainAsset != null)
            {
                // The main asset is a TextAsset whose bytes are a second bundle; that bundle is
                // created from memory and becomes the open bundle. Every failure path closes
                // everything, so a null bundle tells callers that retrieval failed.
                bundleData = bundleDownload.assetBundle.mainAsset as TextAsset;

                if (bundleData != null)
                {
                    AssetBundleCreateRequest bundleRequest = AssetBundle.CreateFromMemory(bundleData.bytes);
                    yield return bundleRequest;

                    if (bundleRequest.assetBundle != null)
                    {
                        // Valid bundle...
                        bundle = bundleRequest.assetBundle;
                    }
                    else
                    {
                        CloseOpenBundle(true);
                    }
                }
                else
                {
                    CloseOpenBundle(true);
                }
            }
            else
            {
                Globals.Print(string.Format("[LOADER] Error Getting Main Asset for bundle {0}", bundleType.ToString()));

                CloseOpenBundle(true);
            }
        }
        else
        {
            Globals.Print("[LOADER] Error Getting Asset Bundle data [Asset Bundle NULL] " + bundleType + "  URL last field:  " + URL.Substring(URL.LastIndexOf("/") + 1));
            CloseOpenBundle(true);
        }

        retrievingAssetBundle = false;
        yield break;
    }

    /// <summary>
    /// True also destroys objects already loaded from the bundle, while false keeps them alive. The
    /// inner bundle is unloaded before the outer download is released.
    /// </summary>
    private void CloseOpenBundle(bool unloadAllData)
    {
        if (bundle != null)
        {
            bundle.Unload(unloadAllData);
            bundle = null;
        }

        CloseOpenExternalBundle();
    }

    private void CloseOpenExternalBundle()
    {
        bundleData = null;
        if (bundleDownload != null)
        {
            if (bundleDownload.assetBundle != null)
            {
                bundleDownload.assetBundle.Unload(true);
            }
            bundleDownload.Dispose();
            bundleDownload = null;
        }
    }

    /// <summary>
    /// Returns false for missing or empty data, when the digest store cannot be created, when its
    /// file did not exist before, when it is not writable, or when cached data does not match the
    /// digest stored for this type's name. On the first run the file is absent, so the result is
    /// false even though the new digest is then written, which triggers one clean and re-download
    /// in the caller.
    /// </summary>
    private bool VerifyAssetBundleCacheIntegrity(BundleType bundleType, string URL, int version, byte[] bundleData, bool newData)
    {
        if (bundleData == null || bundleData.Length == 0)
        {
            Globals.Print("[LOADER] Invalid bundle data retrieved for " + bundleType.ToString() + ".");
            return false;
        }

        // Security Changes
        bool fileExisted = false;
        bool writePermission = false;
        string persistentPath = Application.temporaryCachePath + "/" + BundleIntegrityFileName;

        WELBELIXTamperPrevention welbelixTamperPrevention = WELBELIXTamperPrevention.Create(persistentPath, ref fileExisted, ref writePermission);
        if (welbelixTamperPrevention == null)
        {
            return (false);
        }

        bool bundleDataValid = true;

        if (!fileExisted)
        {
            // Cleaning the cache will delete the integrity tags as well, so the tags are invalid anyway.
            Debug.LogWarning("No file existed" );
            bundleDataValid = false;
        }

        if (fileExisted && !writePermission)
        {
            // Tamper protection requires write permission to the digest file.  If it is crippled, the game is hacked
            Debug.LogWarning("No write permission" );
            bundleDataValid = false;
        }

        if (!newData && !welbelixTamperPrevention.TestDigestForKey(bundleType.ToString(), bundleData, bundleData.Length))
        {
            Debug.LogWarning("BundleDigest has been tampered with!" );
            bundleDataValid = false;
            // DO NOT UNLOAD THE DATA
            // if you unload the data again, you'll get stack overflow on failure,
            // we've already cleaned the cache at this point, so all you need to do is return false here.
        }

        if (newData)
        {
            // Bundle data has now been loaded up
            welbelixTamperPrevention.SetDigestForKey(bundleType.ToString(), bundleData, bundleData.Length);
            if (!welbelixTamperPrevention.Persist())
            {
                Debug.LogWarning("Could not persist digest json file");
            }
            else
            {
                Debug.LogWarning("Data created with signature " + bundleType.ToString());
            }
        }
        else
        {
            Debug.LogWarning("Data loaded with signature " + bundleType.ToString());
        }

        return bundleDataValid;
    }

    /// <summary>
    /// Each frame it scans until one request is incomplete; waiting ends only after a frame in
    /// which every request reports complete, so it always yields at least once.
    /// </summary>
    private IEnumerator WaitForBundleLoadsToComplete(List<BundleLoadDetails> assetsToLoad)
    {
        bool done = false;
        while (!done)
        {
            foreach (BundleLoadDetails assetToLoad in assetsToLoad)
            {
                done = assetToLoad.IsLoadComplete();
                if (!done)
                {
                    break;
                }
            }

            yield return null;
        }
    }
    #endregion

    #region ObjectPool (Optimize for SRP)
    /// <summary>
    /// Duplicates are allowed; lookups always use the first live entry with the name.
    /// </summary>
    private void AddObjectToCache(string assetName, GameObject asset)
    {
        cachedAssetName.Add(assetName);
        cachedAssetObject.Add(asset);
    }
    /// <summary>
    /// Returns a fresh instance of the pooled template, never the template itself; entries whose
    /// object has been destroyed are passed over.
    /// </summary>
    private GameObject InstantiateObjectFromCache(string assetName)
    {
        for (int i = 0; i < cachedAssetObject.Count; ++i)
        {
            if (cachedAssetName[i] == assetName && cachedAssetObject[i] != null)
            {
                return InstantiateObject(cachedAssetObject[i]) as GameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes only the first live entry with this name; entries with destroyed objects are left in
    /// both lists.
    /// </summary>
    public void RemoveObjectFromCache(string assetName)
    {
        for (int i = 0; i < cachedAssetObject.Count; ++i)
        {
            if (cachedAssetName[i] == assetName && cachedAssetObject[i] != null)
            {
                cachedAssetName.RemoveAt(i);
                cachedAssetObject.RemoveAt(i);
                break;
            }
        }
    }
    public void ClearObjectCache()
    {
        cachedAssetName.Clear();
        cachedAssetObject.Clear();
    }
    #endregion

    #region OverrideData
    /// <summary>
    /// Each file is queued as Override text, and overrides.LoadedOverrides receives the text, or
    /// null if it was not found.
    /// </summary>
    private void LoadOverrides()
    {
        if (!overrideLoad)
        {
            overrideLoad = true;
            foreach (string override_filename in OverrideFiles)
            {
                LoadText(override_filename, BundleType.Override, new DownloadTextCompleteDelegate(overrides.LoadedOverrides));
            }
        }
    }

    /// <summary>
    /// Forwards to the overrides object; the bundle object load ignores the result.
    /// </summary>
    private bool ProcessAsset(string assetName, string bundleName, GameObject go)
    {
        return overrides.ProcessAsset(assetName, bundleName, go);
    }
    #endregion


    #region MemoryManagement
    /// <summary>
    /// Waits for Unity's asynchronous unload of assets that are no longer referenced.
    /// </summary>
    public IEnumerator UnloadUnusedAssets()
    {
        yield return Resources.UnloadUnusedAssets();
    }
    #endregion
}

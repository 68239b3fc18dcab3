/*
 * Loads the launcher's default asset bundles as a coroutine whose only outcome is m_status set to
 * Loaded or Failed. Callers poll that status; the bundle and asset dictionaries are filled only
 * when bundles are in use and the manifest loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Launcher
{
    public partial class DefaultResources
    {
        public const string ManifestFile = "AssetBundleManifest.json";
        public const string BundleInfoListFile = "BundleInfoList.json";

        /// <summary>
        /// Without bundles there is nothing to preload. With them: the manifest and the in-app md5
        /// list are read from the bundle root, then every DefaultBundle bundle is loaded with all of
        /// its assets, keyed by their "Assets/..." paths. A missing or bad manifest fails the load.
        /// </summary>
        IEnumerator Preload()
        {
            var log = Common.ULogFile.sharedInstance;
            if (!useBundle)
            {
                m_status = Status.Loaded;
                yield break;
            }

            string root = GetBundleRootPath();
            var manifest = new AssetBundleManifest();
            var wwwList = new List<WWW>();
            var manifestWWW = new WWW(root + "/" + ManifestFile);
            var infoWWW = new WWW(root + "/" + BundleInfoListFile);
            wwwList.Add(manifestWWW);
            wwwList.Add(infoWWW);
            // Both requests are already running when the first yield waits, so the two downloads
            // overlap.
            yield return manifestWWW;
            yield return infoWWW;

            // A bad manifest is acted on only after the WWW list has been unloaded, so the handles
            // are given to _UnloadWWWList on the failure path too.
            bool manifestOk = string.IsNullOrEmpty(manifestWWW.error) && manifest.Load(System.Text.Encoding.UTF8.GetString(manifestWWW.bytes));
            // A BundleInfoList is made even when its file can't be fetched, so a missing md5 list
            // only warns and loading goes on.
            m_bundleInfoList = new BundleInfoList();
            if (string.IsNullOrEmpty(infoWWW.error))
            {
                m_bundleInfoList.Load(System.Text.Encoding.UTF8.GetString(infoWWW.bytes));
            }
            else
            {
                log.LogWarning("DefaultResources: no md5 list: {0}", infoWWW.error);
            }
            _UnloadWWWList(ref wwwList);
            if (!manifestOk)
            {
                log.LogError("DefaultResources: manifest missing or bad at {0}: {1}", root, manifestWWW.error);
                m_status = Status.Failed;
                yield break;
            }

            // Bundle id -> the assets it packs, for the default bundles alone.
            var defaultBundles = new Dictionary<string, List<string>>();
            // Grouping by bundle id means each bundle is fetched once: three default assets in
            // bundle a and one in bundle b give two downloads.
            foreach (var assetPath in manifest.allAssets)
            {
                var info = manifest.Find(assetPath);
                if (!info.isDefault) continue;
                List<string> assets;
                if (!defaultBundles.TryGetValue(info.id, out assets))
                {
                    defaultBundles.Add(info.id, assets = new List<string>());
                }
                assets.Add(assetPath);
            }

            m_loadedBundles = new Dictionary<string, AssetBundle>();
            m_loadedAssets = new Dictionary<string, Object>();
            // Raises Unity's background loading priority for the bundle loads; nothing here sets
            // it back.
            Application.backgroundLoadingPriority = ThreadPriority.High;
            foreach (var pair in defaultBundles)
            {
                var www = new WWW(root + "/" + pair.Key);
                wwwList.Add(www);
                yield return www;
                var bundle = string.IsNullOrEmpty(www.error) ? www.assetBundle : null;
                // A bundle that fails is logged and skipped, so status still ends as Loaded with
                // fewer assets; only the manifest can make it Failed.
                if (bundle == null)
                {
                    log.LogError("DefaultResources: bundle {0} not loaded: {1}", pair.Key, www.error);
                    continue;
                }
                m_loadedBundles[pair.Key] = bundle;
                foreach (var assetPath in pair.Value)
                {
                    // Each asset is loaded as the type its path classifies to; one that comes back
                    // null is left out of m_loadedAssets instead of being stored as null.
                    var asset = bundle.LoadAsset(assetPath, GetTypeFromAssetType(ClassifyAsset(assetPath)));
                    if (asset != null) m_loadedAssets[assetPath] = asset;
                }
            }
            _UnloadWWWList(ref wwwList);

            log.Log("DefaultResources: {0} bundles, {1} assets preloaded", m_loadedBundles.Count, m_loadedAssets.Count);
            m_status = Status.Loaded;
        }
    }
}

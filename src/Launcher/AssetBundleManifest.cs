/*
 * Parses a JSON manifest that maps asset paths to bundle ids and describes each bundle's flags and
 * dependencies, then answers lookups by asset path or by bundle id. Load clears both dictionaries,
 * reads the optional header, fills the asset lookup from the assets object and then completes
 * bundle entries from the bundles object. Every BundleInfo is obtained through
 * GetOrCreateBundleInfo, so an asset's bundle, a dependency and a bundle-list entry with the same
 * id are one shared object. A bundle named only as an asset target or a dependency keeps
 * Flags.None and null deps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Launcher
{
    public class AssetBundleManifest
    {
        public class BundleInfo
        {
            internal string id = string.Empty;
            /// <summary>
            /// Null unless the bundle's own entry in the manifest has a deps array; the entries are
            /// the shared BundleInfo objects of the dependency ids, in manifest order.
            /// </summary>
            internal List<BundleInfo> deps;
            internal Flags flags = Flags.None;
            
            /// <summary>
            /// Bit tests on flags; for example a manifest value of 17 (16 | 1) makes both isDefault
            /// and uncompressed true.
            /// </summary>
            internal bool isDefault { get { return (flags & Flags.DefaultBundle) != 0; } }
            internal bool uncompressed { get { return (flags & Flags.Uncompressed) != 0; } }
        }
        [Flags]
        public enum Flags
        {
            None = 0,
            Uncompressed = 1,
            Explicit = 2,
            Immortal = 4,
            AlwaysDirty = 8,
            DefaultBundle = 16,
        }

        public const bool RemoveDefaultBundle = false;
        public const string HeaderTag = "header";
        public const string AssetListTag = "assets";
        public const string BundleListTag = "bundles";
        public const string DependenciesTag = "deps";
        public const string FlagsTag = "flags";
        
        private string m_target = string.Empty;
        private string m_version = string.Empty;
        private string m_time = string.Empty;
        private Dictionary<string, BundleInfo> m_bundles = new Dictionary<string, BundleInfo>();
        private Dictionary<string, BundleInfo> m_asset2bundleLut = new Dictionary<string, BundleInfo>();

        public int versionNum { get { return 0; } }
        public string target { get { return m_target; } }
        public string version { get { return m_version; } }
        public string[] allAssets { get { return m_asset2bundleLut.Keys.ToArray(); } }

        public BundleInfo Find(string assetPath)
        {
            // 带后缀
            // |-- /xx/XXX/aaaa/bbb.ext1.ext2

            BundleInfo info = null;
            // Exact, case-sensitive key match against the asset paths from the manifest's assets
            // object; gives null when the path is absent.
            m_asset2bundleLut.TryGetValue(assetPath, out info);
            return info;
        }

        public BundleInfo FindById(string id)
        {
            BundleInfo info = null;
            m_bundles.TryGetValue(id, out info);
            return info;
        }

        public bool Load(string source)
        {
            try
            {
                // Clearing first means a Load that throws partway keeps only what was parsed
                // before the exception, and Load then returns false.
                m_bundles.Clear();
                m_asset2bundleLut.Clear();
                var json = JSONObject.Create(source, -2, false, false);
                var header = json.GetField(HeaderTag);
                if (header != null && header.IsObject)
                {
                    header.GetField(ref m_target, "target", string.Empty);
                    header.GetField(ref m_version, "version", "0.0.0");
                    header.GetField(ref m_time, "time", string.Empty);
                }

                var assets = json.GetField(AssetListTag);
                if (assets != null && assets.IsObject)
                {
                    var keys = assets.keys;
                    var vals = assets.list;
                    // keys and list are read as parallel lists, so keys[i] is the asset path whose
                    // value vals[i] names the bundle id; non-string values are skipped.
                    for (int i = 0; i < vals.Count; i++)
                    {
                        var val = vals[i];
                        if (!val.IsString) { continue; }
                        var info = GetOrCreateBundleInfo(val.str);
                        
                        // Add throws on a repeated asset path, which ends Load through the catch
                        // below with a false result.
                        m_asset2bundleLut.Add(keys[i], info);
                    }
                }

                // build bundles
                var bundles = json.GetField(BundleListTag);
                if (bundles != null && bundles.IsObject)
                {
                    var keys = bundles.keys;
                    var vals = bundles.list;
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string key = keys[i];
                        // Reuses any BundleInfo already created for this id in the assets pass, so
                        // the asset lookup sees the flags and deps set here.
                        var info = GetOrCreateBundleInfo(key);

                        var val = vals[i];
                        if (val != null && val.IsObject)
                        {
                            int flags = 0;
                            // An entry without a flags field ends with Flags.None, since flags
                            // starts at 0.
                            val.GetField(ref flags, FlagsTag, 0);
                            info.flags = (Flags)flags;
                            var deps = val.GetField(DependenciesTag);
                            if (deps != null && deps.IsArray)
                            {
                                info.deps = new List<BundleInfo>(deps.Count);
                                for (int j = 0; j < deps.Count; j++)
                                {
                                    // A dependency id not yet seen gets a new BundleInfo here,
                                    // which is filled in if its own bundle entry comes later in
                                    // the loop.
                                    info.deps.Add(GetOrCreateBundleInfo(deps[j].str));
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Common.ULogFile.sharedInstance.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// Keeps one BundleInfo per id, so a bundle first seen as an asset target or as a dependency
        /// is the same object later filled in by the bundle list.
        /// </summary>
        BundleInfo GetOrCreateBundleInfo(string id)
        {
            BundleInfo info = null;
            if (!m_bundles.TryGetValue(id, out info))
            {
                // Interning on first sight makes equal ids from the manifest share one string
                // instance.
                id = string.Intern(id);
                info = new BundleInfo
                {
                    id = id
                };
                m_bundles.Add(id, info);
            }
            return info;
        }
    }
}

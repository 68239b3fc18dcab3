/*
 * Serves assets to the launcher as a singleton component: Load resolves a path and type, checks
 * the in-memory asset table by its full Assets/ path and otherwise falls back to Resources.Load.
 * Path resolution finds the extension with _IndexOfExt, classifies it into an AssetType and maps
 * that to a Unity type, or appends a default extension chosen from the requested type when the
 * path has none. OnInitialize starts the Preload coroutine, and OnUninitialize resets the status
 * and drops the bundle info list, the asset table and every open AssetBundle. GetBundleRootPath
 * builds the file URL of the bundle folder for the running platform.
 */
using IxriNix.Base; // MonoSingleton
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

#pragma warning disable 0168
namespace Launcher
{
    public partial class DefaultResources : MonoSingleton<DefaultResources>
    {
        public enum Status
        {
            None,
            Loaded,
            Failed,
        }

        public enum AssetType
        {
            Unknown,
            Texture,
            Mesh,
            Shader,
            AudioClip,
            AnimationClip,
            Font,
            Controller,
            Material,
            Text,
            Bin,
            Prefab,
            Level,
            Script,
            Video,
            Generic,
            Mix,
        }

        public const string PrefabExt = ".prefab";
        public const string ResourcesRoot = "Assets/Resources/";
        /// <summary>
        /// _IndexOfExt looks at most MaxExtLength + 1 characters back from the end, so an extension
        /// of up to 12 characters counting its dot, such as .controller, is still found.
        /// </summary>
        public const int MaxExtLength = 11;

        static string _BundleFilePathVariant = string.Empty;
        public static string BundleFilePathVariant {
            get { return _BundleFilePathVariant; }
            set {
                // Null becomes empty and surrounding whitespace is trimmed; an empty variant adds
                // no extra folder segment in GetBundleRootPath.
                _BundleFilePathVariant = value ?? string.Empty;
                _BundleFilePathVariant = _BundleFilePathVariant.Trim();
            }
        }

        public static bool useBundle = false;
        public static bool useUpdate = false;

        Status m_status = Status.None;
        public bool isLoaded { get { return m_status == Status.Loaded; } }
        public Status status { get { return m_status; } }

        BundleInfoList m_bundleInfoList;
        public BundleInfoList bundleInfoList { get { return m_bundleInfoList; } }

        Dictionary<string, AssetBundle> m_loadedBundles;
        /// <summary>
        /// Keyed by full project paths such as Assets/Resources/UI/Button.prefab, matching the key
        /// Load builds; Load tolerates this being null.
        /// </summary>
        Dictionary<string, UnityEngine.Object> m_loadedAssets;

        struct LoadParams
        {
            internal string fullPath;
            internal string fullPathWithoutExt;
            internal Type type;

            /// <summary>
            /// Joins path and type name, e.g. UI/Button.prefab:GameObject; type is non-null
            /// whenever the value comes from _FixAssetPathWithType.
            /// </summary>
            internal string GetFullAssetPath() {
                var sb = Common.StringUtils.newStringBuilder;
                sb.Append(fullPath);
                sb.Append(':');
                sb.Append(type.Name);
                return sb.ToString();
            }
        }

        private static int _IndexOfExt(string fullPathName)
        {
            int last = fullPathName.Length - 1;
            // Index 0 is never checked, so a name that is only a leading dot, such as .gitignore,
            // yields -1.
            int leftMost = Math.Max(1, last - MaxExtLength);
            // Scans backwards and stops at a path separator so a dot in a folder name is ignored;
            // ui/icon.png gives 7, while a/b.c/file gives -1.
            for (int i = last; i >= leftMost; i--) {
                char ch = fullPathName[i];
                if (ch == '/' || ch == '\\') // '\\' (win32)
                    break;
                else if (ch == '.') {
                    return i;
                }
            }
            return -1;
        }

        public static AssetType ClassifyAssetByExt(string ext) {
            // Any unrecognised extension maps to Generic; Unknown is only returned by
            // ClassifyAsset for a path with no extension found.
            var t = AssetType.Generic;
            switch (ext) {
            case ".ttf":
                t = AssetType.Font;
                break;
            case ".png":
            case ".tga":
            case ".jpg":
            case ".bmp":
            case ".psd":
            case ".dds":
            case ".exr":
                t = AssetType.Texture;
                break;
            case ".anim":
                t = AssetType.AnimationClip;
                break;
            case ".controller":
                t = AssetType.Controller;
                break;
            case ".mat":
                t = AssetType.Material;
                break;
            case ".fbx":
            case ".obj":
            case ".mesh.asset":
                t = AssetType.Mesh;
                break;
            case ".shader":
            case ".cginc":
                t = AssetType.Shader;
                break;
            case ".cs":
            case ".js":
                t = AssetType.Script;
                break;
            case PrefabExt:
                t = AssetType.Prefab;
                break;
            case ".unity":
                t = AssetType.Level;
                break;
            case ".txt":
            case ".lua":
            case ".json":
            case ".xml":
                t = AssetType.Text;
                break;
            case ".bytes":
                t = AssetType.Bin;
                break;
            case ".wav":
            case ".mp3":
            case ".ogg":
                t = AssetType.AudioClip;
                break;
            case ".mp4":
                t = AssetType.Video;
                break;
            default:
                break;
            }
            return t;
        }

        public static AssetType ClassifyAsset(string filePath) {
            int extPos = _IndexOfExt(filePath);
            if (extPos != -1) {
                // ".mesh.asset" is the one two-part extension; it starts at the dot before "mesh".
                if (filePath.EndsWith(".mesh.asset", StringComparison.OrdinalIgnoreCase)) extPos -= 5;
                // For m.mesh.asset the dot found is at index 6, and 6 - 5 = 1 makes the substring
                // .mesh.asset.
                string ext = filePath.Substring(extPos);
                // The extension is passed through Common.StringUtils.ToLower before matching, and
                // every case label is lowercase.
                return ClassifyAssetByExt(Common.StringUtils.ToLower(ref ext));
            }
            return AssetType.Unknown;
        }

        public static Type GetTypeFromAssetType(AssetType type) {
            switch (type)
            {
                case AssetType.Prefab: return typeof(GameObject);
                case AssetType.Texture: return typeof(Texture);
                case AssetType.AnimationClip: return typeof(AnimationClip);
                case AssetType.AudioClip: return typeof(AudioClip);
                case AssetType.Shader: return typeof(Shader);
                case AssetType.Mesh: return typeof(Mesh);
                case AssetType.Material: return typeof(Material);
                case AssetType.Font: return typeof(Font);
                case AssetType.Text: return typeof(TextAsset);
                // Controller, Bin, Level, Script, Video, Generic, Mix and Unknown have no specific
                // type here and load as UnityEngine.Object.
                default: return typeof(UnityEngine.Object);
            }
        }


        static LoadParams _FixAssetPathWithType(string filePath, Type type) {
            var result = new LoadParams();
            int extPos = _IndexOfExt(filePath);
            // A path with an extension keeps it as fullPath; a caller-given type is kept as is,
            // and only a null type is inferred from the extension.
            if (extPos != -1) {
                result.fullPath = filePath;
                result.fullPathWithoutExt = filePath.Substring(0, extPos);
                if (type == null) {
                    var assetType = ClassifyAsset(filePath);
                    type = GetTypeFromAssetType(assetType);
                }
            } else {
                result.fullPathWithoutExt = filePath;
                if (type != null) {
                    // Without an extension the requested type picks one: GameObject or any
                    // Component type means a prefab, so UI/Button with typeof(Image) gives
                    // UI/Button.prefab. Types not listed leave fullPath null, which makes Load
                    // skip the asset table.
                    if (type == typeof(GameObject) ||
                        type.IsSubclassOf(typeof(Component)) ||
                        type == typeof(Component)) {
                        result.fullPath = filePath + PrefabExt;
                    } else if (type == typeof(AnimationClip)) {
                        result.fullPath = filePath + ".anim";
                    } else if (type == typeof(Shader)) {
                        result.fullPath = filePath + ".shader";
                    } else if (type == typeof(Material)) {
                        result.fullPath = filePath + ".mat";
                    }
                } else {
                    // No extension and no type means a prefab is assumed.
                    type = typeof(GameObject);
                    result.fullPath = filePath + PrefabExt;
                }
            }
            // Ensures a non-null type for Resources.Load and GetFullAssetPath.
            result.type = type ?? typeof(UnityEngine.Object);
            return result;
        }
        private static string RelateToResourcesPath(string path) {
            // Ordinal prefix match only; any other path goes to Resources.Load unchanged.
            if (path.StartsWith(ResourcesRoot, StringComparison.Ordinal))
            {
                return path.Substring(ResourcesRoot.Length);
            }
            else
            {
                return path;
            }
        }
        public UnityEngine.Object Load(string filePath, Type type)
        {
            UnityEngine.Object result = null;
            try
            {
                var args = _FixAssetPathWithType(filePath, type);
                // The table is consulted only when it exists, the path is outside Default/ and a
                // full path was resolved; Default/ paths always go straight to Resources.Load.
                if (m_loadedAssets != null && !filePath.StartsWith("Default/", StringComparison.Ordinal)
                    && !string.IsNullOrEmpty(args.fullPath))
                {
                    if (args.fullPath.StartsWith("Assets/", StringComparison.Ordinal) == false)
                    {
                        // Relative paths are taken as lying under Assets/Resources/, so UI/Button
                        // resolves to the key Assets/Resources/UI/Button.prefab.
                        args.fullPath = ResourcesRoot + args.fullPath;
                    }
                    m_loadedAssets.TryGetValue(args.fullPath, out result);
                }

                if (result == null)
                {
                    string path = RelateToResourcesPath(args.fullPathWithoutExt);
                    // Resources.Load takes a path without extension relative to a Resources
                    // folder, hence fullPathWithoutExt with any Assets/Resources/ prefix removed.
                    result = Resources.Load(path, args.type);
                }
            }
            catch (Exception e) {
            }
            // An exception anywhere above is swallowed and gives null, the same result as a
            // missing asset.
            return result;
        }

        public void CloseAssetBundles()
        {
            if (m_loadedBundles != null)
            {
                foreach (var pair in m_loadedBundles)
                {
                    var bundle = pair.Value;
                    if (bundle != null)
                    {
                        // Unload(false) frees the bundle's data but keeps objects already loaded
                        // from it alive.
                        bundle.Unload(false);
                    }
                }
                m_loadedBundles.Clear();
                // Set to null so a second call does nothing.
                m_loadedBundles = null;
            }
        }

        static string GetStreamingAssetsPath() {
            if (Application.platform == RuntimePlatform.Android)
                return Application.streamingAssetsPath;
            return "file://" + Application.streamingAssetsPath;
        }

        static string GetBundleRootPath() {
            var p = Application.platform;
            if (p == RuntimePlatform.WindowsEditor ||
                p == RuntimePlatform.OSXEditor ||
                p == RuntimePlatform.WindowsPlayer ||
                p == RuntimePlatform.OSXPlayer) {

                string platformSubFolder = string.Empty;
                if (Application.isEditor) {
                    // In the editor the build target name is read by reflection, first from an
                    // editor helper and then from EditorUserBuildSettings.activeBuildTarget.
                    var evalue =  Common.Utils.RflxStaticCall("AresEditor.EditorUtils", "GetCurrentBuildTarget", null, "Assembly-CSharp-Editor");
                    if (evalue as string == null) { 
                        var buildTarget = Common.Utils.RflxGetValue("UnityEditor.EditorUserBuildSettings", "activeBuildTarget", "UnityEditor");
                        if (buildTarget != null)
                            evalue = buildTarget.ToString();
                    }

                    string bt = evalue as string;
                    if (!string.IsNullOrEmpty(bt))
                    {
                        platformSubFolder = string.Format("{0}/../AssetBundles/{1}{2}/last", Application.dataPath, bt, string.IsNullOrEmpty(BundleFilePathVariant) ? string.Empty : "/" + BundleFilePathVariant);
                        // If the per-target bundle folder does not exist, the StreamingAssets
                        // bundle folder is used instead.
                        if(!System.IO.Directory.Exists(platformSubFolder))
                        {
                            platformSubFolder = GetStreamingAssetsPath() + "/AssetBundles";
                        }
                    }
                }

                // Standalone players, or an editor whose build target could not be read, use the
                // StandaloneWindows output folder.
                if (string.IsNullOrEmpty(platformSubFolder)) {
                    platformSubFolder = string.Format("{0}/../AssetBundles/StandaloneWindows{1}/last", Application.dataPath, string.IsNullOrEmpty(BundleFilePathVariant) ? string.Empty : "/" + BundleFilePathVariant);                    
                }

                platformSubFolder = Path.GetFullPath(new System.Uri(platformSubFolder).LocalPath);
                platformSubFolder = platformSubFolder.Replace('\\', '/');
                return "file://" + platformSubFolder;
            }

            // Platforms other than the desktop ones above read bundles from
            // StreamingAssets/AssetBundles.
            return GetStreamingAssetsPath() + "/AssetBundles";
        }

        protected override void OnInitialize()
        {
            Common.ULogFile.sharedInstance.Log("DefaultResources.OnInitialize");
            StartCoroutine(Preload());
        }

        protected override void OnUninitialize()
        {
            Common.ULogFile.sharedInstance.Log("DefaultResources.OnUninitialize");
            // Resetting status makes isLoaded false before the data it stands for is dropped.
            m_status = Status.None;

            m_bundleInfoList = null;
            if (m_loadedAssets != null)
            {
                m_loadedAssets.Clear();
                m_loadedAssets = null;
            }
            // Unloads every open AssetBundle and nulls the bundle table.
            CloseAssetBundles();
        }
        static void _UnloadWWWList(ref List<WWW> wwwList)
        {
            for (int i = 0; i < wwwList.Count; i++)
            {
                // Disposes each request, then empties the list so the caller's list can be reused.
                wwwList[i].Dispose();
            }
            wwwList.Clear();

            // Sets the background loading priority back to Normal once the requests are released.
            Application.backgroundLoadingPriority = ThreadPriority.Normal;
        }
    }
}
#pragma warning restore 0168

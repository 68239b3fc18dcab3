// Stand-in for the Unity engine (not the engine itself): assets, Resources, AssetBundle and WWW.
// Files are read for real; text files become TextAssets and images blank textures. Prefabs and
// other engine-serialized assets are engine scenes, not modelled here: they load as null, as
// Unity answers for a missing asset. A bundle is a zip of assets named by their "Assets/..." paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Shader : Object { }
    public class Mesh : Object { }
    public class Font : Object { }
    public class AnimationClip : Object { }
    public class AudioClip : Object { }
    public class Animation : Behaviour { }

    public class TextAsset : Object
    {
        readonly byte[] mBytes;

        internal TextAsset(byte[] bytes)
        {
            mBytes = bytes;
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(mBytes); } }

        /// <summary>The asset a file's extension makes, if it is of the wanted type.</summary>
        internal static Object Make(string file, byte[] bytes, Type type)
        {
            Object asset = null;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt": case ".xml": case ".json": case ".bytes": case ".lua": case ".csv": case ".html": case ".htm": case ".yaml":
                    asset = new TextAsset(bytes);
                    break;
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".bmp": case ".psd": case ".exr":
                    asset = new Texture2D(1, 1);
                    break;
            }
            if (asset == null || !(type ?? typeof(Object)).IsInstanceOfType(asset)) return null;
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }
    }

    /// <summary>Assets under dataPath/Resources, named without their extension.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            if (!Directory.Exists(folder)) return null;
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(full) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(full)) continue;
                var asset = TextAsset.Make(file, File.ReadAllBytes(file), systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();

        /// <summary>Null, with an error logged, when the data is not a bundle.</summary>
        internal static AssetBundle Open(byte[] data)
        {
            try
            {
                var bundle = new AssetBundle();
                using (var zip = new ZipArchive(new MemoryStream(data)))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var bytes = new MemoryStream();
                        using (var stream = entry.Open()) stream.CopyTo(bytes);
                        bundle.mEntries[entry.FullName] = bytes.ToArray();
                    }
                }
                return bundle;
            }
            catch (InvalidDataException e)
            {
                Debug.LogError("AssetBundle: " + e.Message);
                return null;
            }
        }

        public Object LoadAsset(string name, Type type)
        {
            byte[] bytes;
            return mEntries.TryGetValue(name, out bytes) ? TextAsset.Make(name, bytes, type) : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            mEntries.Clear();
        }
    }

    /// <summary>Reads plain paths and file:// URLs, at once; isDone is true from the start.</summary>
    public class WWW : IDisposable
    {
        byte[] mBytes;
        AssetBundle mBundle;

        public WWW(string url)
        {
            Uri uri;
            string path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? (uri.IsFile ? uri.LocalPath : null) : url;
            try
            {
                if (path == null) throw new NotSupportedException("only files can be read here: " + url);
                mBytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public byte[] bytes { get { return mBytes ?? new byte[0]; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (mBundle == null && mBytes != null) mBundle = AssetBundle.Open(mBytes);
                return mBundle;
            }
        }

        public void Dispose()
        {
            mBytes = null;
        }
    }
}

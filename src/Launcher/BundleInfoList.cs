/*
 * Holds a table from bundle id to an md5 string, loaded from JSON with parallel id and md5 arrays;
 * lookups for unknown ids give an empty md5 rather than failing.
 */
using System;
using System.Collections.Generic;

namespace Launcher {

    public class BundleInfoList {
        public struct Info {
            public string md5;
            /// <summary>
            /// Lets an Info be tested as a condition: it is true only when md5 is non-empty, so if
            /// (list.Get(id)) checks that the id was loaded with a hash.
            /// </summary>
            public static implicit operator bool(Info info)
            {
                return !string.IsNullOrEmpty(info.md5);
            }
        }
        Dictionary<string, Info> _info = new Dictionary<string, Info>();

        public BundleInfoList() {
        }

        public Info Get(string id) {
            Info ret;
            if (_info.TryGetValue(id, out ret)) {
                return ret;
            } else {
                return new Info { md5 = string.Empty };
            }
        }

        public string GetInAppBundleMd5(string id) {
            Info info;
            if (_info.TryGetValue(id, out info)) {
                return info.md5;
            }
            return string.Empty;
        }

        public bool Load(string source) {
            try {
                // Any exception from parsing is logged and turns into a false result.
                return _Load(source);
            } catch (Exception e) {
                Common.ULogFile.sharedInstance.LogException(e);
            }
            return false;
        }

        bool _Load(string source) {
            // Cleared before validation, so a rejected or failed load leaves the table empty or
            // only partly filled.
            _info.Clear();
            var json = JSONObject.Create(source, -2, false, false);
            if (!json.IsObject)
                return false;

            var id = json.GetField("id");
            var md5 = json.GetField("md5");
            if (id == null || !id.IsArray || md5 == null || !md5.IsArray)
                return false;

            int idCount = id.Count;
            int md5Count = md5.Count;
            // Arrays of different lengths reject the whole input, since ids and hashes are paired
            // by index.
            if (idCount != md5Count) {
                return false;
            }

            for (int i = 0; i < idCount; i++) {
                // The indexer lets a repeated id overwrite the earlier md5, so the last pair wins.
                _info[id[i].str] = new Info { md5 = string.Intern(md5[i].str) };
            }


            return true;
        }
    }
}

/*
 * Loads localized strings for the update screens into a static lookup. The LoadUpdateLanguage
 * coroutine waits until GameStart reports region and language set. It then builds the file path
 * from the language saved in PlayerPrefs for that region, or from GameStart's default language. It
 * reads the XML from persistent data if a copy exists there, otherwise from StreamingAssets
 * through WWW, and stores each root/language element's name and value. LoadLanguageCofigFinished
 * turns true at the end even when loading failed; callers wait on it and then use GetStringByName.
 */
using Common;
using Raldania.Start;
using Mono.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using UnityEngine;

namespace Selrifen.Update
{
    public class Updatelanguage
    {
        /// <summary>
        /// Never cleared; a name's first value is kept, so a second load only adds names not seen
        /// before.
        /// </summary>
        static Dictionary<string, string> LanguageString = new Dictionary<string, string>();

        public static bool LoadLanguageCofigFinished = false;
        /// <summary>
        /// Same format GameLanguage saves under, so a language picked there is found here when the
        /// region strings match.
        /// </summary>
        private const string KLanguagePrefsKeyFormat = "area_{0}_prefs_key";

        static string GetLocalizePath(string region)
        {
            string relativePath = string.Empty;
            // A null or empty region yields an empty relative path.
            if (string.IsNullOrEmpty(region) == false)
            {
                string key = string.Format(KLanguagePrefsKeyFormat,region);
                string cachedLanguage = PlayerPrefs.GetString(key);
                if (string.IsNullOrEmpty(cachedLanguage) == false)
                {
                    // Region "Taiwan" with saved language "zh" gives
                    // "/StreamingAssets/Localize/Taiwan/zh/SelrifenUpdate/UpdateLanguage.xml".
                    relativePath = string.Format("/StreamingAssets/Localize/{0}/{1}/SelrifenUpdate/UpdateLanguage.xml",region, cachedLanguage);
                }
                else
                {
                    // This fallback takes the region from GameStart rather than the parameter; the
                    // two are equal when called from LoadUpdateLanguage.
                    relativePath = string.Format("/StreamingAssets/Localize/{0}/{1}/SelrifenUpdate/UpdateLanguage.xml", GameStart.Instance.LocalizeRegion, GameStart.Instance.LocalizeDefultLanguage);
                }
            }
            return relativePath;
        }


       

        public static IEnumerator LoadUpdateLanguage()
        {
            while (true)
            {
                if (GameStart.Instance.SetRegionAndLanguageFinished)
                {
                    break;
                }
                // Yields one frame between checks until GameStart is ready.
                yield return 0;
            }

            string relativePath = GetLocalizePath(GameStart.Instance.LocalizeRegion);
            // The persistent copy mirrors the StreamingAssets layout under persistentDataPath.
            string fullPath = PersistentPath.persistentDataPath + relativePath;
            SecurityParser sp = null;
            if (File.Exists(fullPath))
            {
                sp = MonoXmlUtils.LoadXml(fullPath);
            }
            else
            {
                // streamingAssetsPath already is the StreamingAssets folder, so the prefix is
                // removed to avoid doubling it.
                fullPath = Application.streamingAssetsPath + relativePath.Replace(@"/StreamingAssets", string.Empty);
  
				ULogFile.sharedInstance.Log ("language fullPath = {0}", fullPath);
                WWW www = new WWW(fullPath);
                yield return www;
                if (www.isDone && string.IsNullOrEmpty(www.error))
                {
                    byte[] bytes = www.bytes;
                    try
                    {
                        string str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                        sp = MonoXmlUtils.LoadXmlFromContent(str);
                        if (sp == null || sp.ToXml() == null)
                        {
                            ULogFile.sharedInstance.LogError("parse UpdateLanguage xml is null !");
                        }
                    }
                    catch
                    {
                        ULogFile.sharedInstance.LogError("parse UpdateLanguage xml is error!");
                    }
                    finally
                    {
                        www.Dispose();
                    }
                }
                else
                {
                    Debug.LogError("language www.error = " + www.error);
                    www.Dispose();
                }
            }
            if (sp != null)
            {
                try
                {
                    SecurityElement se = sp.ToXml();
                    // Each matched element supplies a name and a value attribute.
                    SecurityElement[] seArray = GameStart.Instance.ParseNodes(se, "root/language");
                    for (int i = 0; seArray != null && i < seArray.Length; i++)
                    {
                        if (seArray[i] != null)
                        {
                            SecurityElement item = seArray[i];
                            string language = item.Attribute("name");
                            string langStr = item.Attribute("value");

                            string outlangValue = string.Empty;
                            // Duplicate names keep the first value seen.
                            if (!LanguageString.TryGetValue(language, out outlangValue))
                            {
                                LanguageString.Add(language, langStr);
                            }
                        }
                    }
                }
                catch
                {
                    UDebug.Print("parse language xml error");
                }
            }
            else
            {
                ULogFile.sharedInstance.LogError("UpdateLanguage SecurityParser is null !");
            }

            // Set on every path, including a missing file or a parse error, so waiters never hang
            // but may find no strings.
            LoadLanguageCofigFinished = true;
            Debug.Log(string.Format("LoadLanguageCofigFinished = {0}", LoadLanguageCofigFinished));
        }



        /// <summary>
        /// 根据文字名取得文字内容
        /// </summary>
        public static string GetStringByName(string name)
        {
            // Returns empty before anything has loaded. Once the table has entries, an unknown
            // name returns null because TryGetValue overwrites outString.
            string outString = string.Empty;
            if (LanguageString != null && LanguageString.Count > 0)
            {
                LanguageString.TryGetValue(name, out outString);
            }
            return outString;
        }
    }
}

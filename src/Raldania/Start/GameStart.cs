using System.Collections;
using System.Collections.Generic;
using System.Security;
using Common;
using Lan;
using Launcher;
using Selrifen.Update;
using UnityEngine;

namespace Raldania.Start
{
    /// <summary>
    /// The launcher's entry: sets up crash reports and the assembly loader, settles the language,
    /// then brings up the update strings, the default resources, the update centre and the game's
    /// assemblies.
    /// </summary>
    public class GameStart : MonoBehaviour
    {
        public const string GameAssemblyName = "Assembly-CSharp";
        public const string GameEntryClass = "GameEntry";
        const string SelectLanguageScreen = "SelectGameLanguage";

        public static GameStart Instance;

        public bool useBundle = false;
        public string LocalizeDefultLanguage = "zh_TW";
        public bool SetRegionAndLanguageFinished = false;

        UIRoot m_uiRoot;

        public string LocalizeRegion { get { return LocaleY.DistributionRegion.Taiwan.ToString(); } }

        void Awake()
        {
            Instance = this;
            BugReporter.Init();
            DLLLoader.Setup();
        }

        IEnumerator Start()
        {
            if (GameLanguage.Instance.SelectedLanguage())
            {
                yield return StartCoroutine(GameLanguage.Instance.IsShowSeleceGameLanguage());
                if (GameObject.Find(SelectLanguageScreen) == null)
                {
                    ULogFile.sharedInstance.Log("GameStart: no {0} screen is open, going on with {1}", SelectLanguageScreen, LocalizeDefultLanguage);
                }
                while (GameObject.Find(SelectLanguageScreen) != null)
                {
                    yield return null;
                }
            }
            SetRegionAndLanguageFinished = true;

            StartCoroutine(Updatelanguage.LoadUpdateLanguage());
            DefaultResources.useBundle = useBundle;
            while (DefaultResources.sharedInstance.status == DefaultResources.Status.None)
            {
                yield return null;
            }
            ULogFile.sharedInstance.Log("GameStart: DefaultResources {0}", DefaultResources.sharedInstance.status);
            gameObject.AddComponent<UpdateCenter>();
            DLLLoader.Load();
        }

        public void SetUIRoot(UIRoot root)
        {
            m_uiRoot = root;
        }

        /// <summary>Calls a static function of the game's entry class; null when the game's assembly isn't loaded.</summary>
        public object AssemblyCallFun(string funcName, object[] args)
        {
            ULogFile.sharedInstance.Log("GameStart.AssemblyCallFun {0}.{1}", GameEntryClass, funcName);
            return Utils.RflxStaticCall(GameEntryClass, funcName, args, GameAssemblyName);
        }

        /// <summary>
        /// "root/a/b": the first name is the root element's tag, each further one a child tag; the
        /// answer is every element at the last level, empty when none matches.
        /// </summary>
        public SecurityElement[] ParseNodes(SecurityElement root, string path)
        {
            string[] tags = path.Split('/');
            var level = new List<SecurityElement>();
            if (root != null && root.Tag == tags[0])
            {
                level.Add(root);
            }
            for (int i = 1; i < tags.Length; i++)
            {
                var next = new List<SecurityElement>();
                foreach (var element in level)
                {
                    if (element.Children == null) continue;
                    foreach (SecurityElement child in element.Children)
                    {
                        if (child.Tag == tags[i]) next.Add(child);
                    }
                }
                level = next;
            }
            return level.ToArray();
        }
    }
}

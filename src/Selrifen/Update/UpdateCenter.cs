/*
 * Unity component that drives the update screen. Awake keeps the screen from sleeping, Start
 * builds or reuses the update UI and then seeds network polling, and Update polls network state
 * every frame. The UI root named [UIRootForUpdate] is found in the scene or instantiated from
 * launcher resources and exposed through UIRootTrans. It is given a UIUpdateForm child carrying a
 * UIUpdateForm component. On quit, GameStart is asked to run AbortFlows.
 */
using UnityEngine;
using Common;
using Raldania.Start;
using Selrifen.Update;

namespace Selrifen.Update
{
    public class UpdateCenter : MonoBehaviour
    {
        public static Transform UIRootTrans;

        public const string MyUIRootPath = "Launcher/AppUpdater/UIRoot/UIRoot";
        public const string MyMsgBoxUIPath = "Launcher/AppUpdater/UIRoot/UIMsgBoxForm";
        public const string MyUpdateFormUIPath = "Launcher/AppUpdater/UIRoot/UIUpdateForm";
        public const string MyUpdateNoticeUIPath = "Launcher/AppUpdater/UIRoot/UIUpdateNoticeForm";

        public const string GameUIRootName = "UIRoot";


        private void Awake()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        void Start()
        {
            LoadUpdateForm();

            NetWorkState.InitNetWork();
        }


        void Update()
        {
            NetWorkState.UpdateNetWork();
        }

        void OnApplicationQuit()
        {
            GameStart.Instance.AssemblyCallFun("AbortFlows", null);
        }

        void LoadUpdateForm()
        {
            string myUIRootName = "[UIRootForUpdate]";
            string myFormName = "UIUpdateForm";

            GameObject goMyRoot = GameObject.Find(myUIRootName);
            if (goMyRoot == null)
            {
                // LoadPrefabFromResources returns null for a missing prefab, and the next line
                // then throws, so the root prefab must exist.
                goMyRoot = LoadPrefabFromResources(MyUIRootPath, myUIRootName);
            }
            UIRootTrans = goMyRoot.transform;

            GameObject goMyForm = null;
            var myFormTrans = goMyRoot.transform.FindChild(myFormName);
            if (myFormTrans == null)
            {
                goMyForm = LoadPrefabFromResources(MyUpdateFormUIPath, myFormName);

            }
            else
            {
                goMyForm = myFormTrans.gameObject;
            }
            // Runs even for a reused child, resetting its local transform each time.
            AddChild(goMyRoot, goMyForm);
            // Looked up by type name; the component is added only when absent, so repeated calls
            // don't stack duplicates.
            var script = goMyForm.GetComponent(myFormName);
            if (script == null)
            {
                script = goMyForm.AddComponent<UIUpdateForm>();
            }
        }


        public static GameObject LoadPrefabFromResources(string path, string goName)
        {
            GameObject srcGo = null;
            // srcGo was just set to null, so this check always passes and the load always runs.
            if (srcGo == null)
            {
                srcGo = IxriNix.Base.MonoSingleton<Launcher.DefaultResources>.sharedInstance.Load(path, typeof(GameObject)) as GameObject;
            }
            if (srcGo == null)
            {
                Debug.LogError("UIUpdateNoticeForm: 没有找到 " + path);
                return null;
            }

            var goT = GameObject.Instantiate(srcGo) as GameObject;
            // Renamed so that later lookups by name, such as GameObject.Find or FindChild, match
            // the copy.
            goT.name = goName;
            return goT;
        }

        public static void AddChild(GameObject parent, GameObject child)
        {
            // Setting parent keeps the world pose, so the next three lines reset the local values
            // to put the child at the parent's origin with identity rotation and unit scale.
            child.transform.parent = parent.transform;
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;
        }
    }
}

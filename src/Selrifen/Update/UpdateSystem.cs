using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Common;
using UnityEngine;

namespace Selrifen.Update
{
    /// <summary>
    /// The back download: files fetched from the update server into the persistent StreamingAssets
    /// folder while the game goes on. One that loses the network waits for WiFi, and NetWorkState
    /// starts it again when WiFi comes back.
    /// </summary>
    public class UpdateSystem : IxriNix.Base.MonoSingleton<UpdateSystem>
    {
        public enum BackDownloadState
        {
            NotTriggerDownload,
            AlreadyTriggerDownload,
            WaitWiFiDownload,
        }

        public static UpdateSystem Instance { get { return sharedInstance; } }

        /// <summary>The update server's address, a setting: the files are fetched from under it.</summary>
        public string serverUrl = string.Empty;
        public BackDownloadState backDownloadState = BackDownloadState.NotTriggerDownload;
        public List<string> BackDownloadResList;

        public void InitialBackDownload(Action callback)
        {
            backDownloadState = BackDownloadState.AlreadyTriggerDownload;
            StartCoroutine(BackDownload(callback));
        }

        IEnumerator BackDownload(Action callback)
        {
            string root = PersistentPath.persistentDataPath + "/StreamingAssets/";
            foreach (var file in BackDownloadResList.ToArray())
            {
                var www = new WWW(serverUrl + "/" + file);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    ULogFile.sharedInstance.LogError("Back download of {0} failed: {1}", file, www.error);
                    www.Dispose();
                    backDownloadState = BackDownloadState.WaitWiFiDownload;
                    yield break;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(root + file));
                File.WriteAllBytes(root + file, www.bytes);
                www.Dispose();
            }
            ULogFile.sharedInstance.Log("Back download finished: {0} files", BackDownloadResList.Count);
            if (callback != null) callback();
        }
    }
}

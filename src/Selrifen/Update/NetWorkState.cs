/*
 * Polls Unity's internet reachability and notifies subscribers when the connection type changes.
 * InitNetWork must run first to seed the previous state and the timer. UpdateNetWork is called
 * every frame and samples at most every 0.5 s while no background download is triggered, or every
 * 1 s otherwise. In the second mode, a change to Wi-Fi also starts UpdateSystem's background
 * download, unless it is already triggered, and only when a resource list exists.
 */
using System;
using UnityEngine;

namespace Selrifen.Update
{
    public class NetWorkState
    {
        /// <summary>
        /// Called with the new state only on a change, never for the first sample taken by
        /// InitNetWork.
        /// </summary>
        public static Action<E_NetWorkState> NoticeNetChange;
        private static E_NetWorkState curNetWorkState = E_NetWorkState.Net_WiFi;
        private static E_NetWorkState preNetWorkState = E_NetWorkState.Net_WiFi;

        private const int NETWORK_NOENABLE = 0;         //未连接
        private const int NETWORK_WIFI = 1;             //wifi
        private const int NETWORK_DATA = 2;             //数据流量

        private static float checkNetDelta = 0;
        /// <summary>
        /// Time of the last sample; both polling modes share it, so switching modes does not reset
        /// the interval.
        /// </summary>
        private static float startTime;
        private static float teststartTime;

        public static void InitNetWork()
        {
            curNetWorkState = GetCurNetWorkState();
            preNetWorkState = curNetWorkState;

            startTime = Time.realtimeSinceStartup;
            teststartTime = startTime;
        }

        public static E_NetWorkState CurNetWorkState
        {
            get { return curNetWorkState; }
        }

        public static void UpdateNetWork()
        {
            if(UpdateSystem.Instance.backDownloadState == UpdateSystem.BackDownloadState.NotTriggerDownload )
            {
                checkNetDelta = Time.realtimeSinceStartup - startTime;
                // With startTime 10.0, a call at 10.4 does nothing and a call at 10.5 samples and
                // moves startTime to 10.5.
                if (checkNetDelta >= 0.5f)
                {
                    startTime = Time.realtimeSinceStartup;
                    curNetWorkState = GetCurNetWorkState();
                    if (curNetWorkState != preNetWorkState)
                    {
                        if (NoticeNetChange != null)
                        {
                            NoticeNetChange(curNetWorkState);
                        }
                        // Updated after notifying, so each change fires the callback once.
                        preNetWorkState = curNetWorkState;
                       
                    }                    
                }
            }
            if(UpdateSystem.Instance.backDownloadState != UpdateSystem.BackDownloadState.NotTriggerDownload)
            {
                checkNetDelta = Time.realtimeSinceStartup - startTime;
                if (checkNetDelta >= 1)
                {
                    startTime = Time.realtimeSinceStartup;
                    curNetWorkState = GetCurNetWorkState();
                    if (curNetWorkState != preNetWorkState)
                    {
                        if (NoticeNetChange != null)
                        {
                            NoticeNetChange(curNetWorkState);
                        }
                        // For example, going from Net_4G to Net_WiFi while the state is not
                        // AlreadyTriggerDownload starts the download, passing null.
                        if (curNetWorkState == E_NetWorkState.Net_WiFi)
                        {
                            if(UpdateSystem.Instance.backDownloadState != UpdateSystem.BackDownloadState.AlreadyTriggerDownload)
                            {
                                if (UpdateSystem.Instance.BackDownloadResList != null )
                                {
                                    UpdateSystem.Instance.InitialBackDownload(null);
                                }
                            }
                        }
                        preNetWorkState = curNetWorkState;
                    }
                }
            }
        }

        public static E_NetWorkState GetCurNetWorkState()
        {
            // Maps reachability to the enum; any unlisted value falls through to Net_WiFi.
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                    {
                        return
                            E_NetWorkState.No_Enable;
                    }
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    {
                        return
                            E_NetWorkState.Net_4G;
                    }
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    {
                        return
                            E_NetWorkState.Net_WiFi;
                    }
            }
            return
                E_NetWorkState.Net_WiFi;
        }
    }
}

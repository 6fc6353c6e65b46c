/*
 * Tracks one asset bundle download in progress: the WWW request, its size (0 unless set), the
 * callbacks waiting for success or failure, and a reference count that is 1 on creation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    public class DownloadingAssetBundle
    {
        public WWW Download;
        public int DownloadSize;
        public List<Action<LoadedAssetBundle>> waitingForSuccess = new List<Action<LoadedAssetBundle>>();
        public List<Action> waitingForFail = new List<Action>();
        public int ReferenceCount;

        public DownloadingAssetBundle(WWW www)
        {
            this.Download = www;
            this.ReferenceCount = 1;
        }
    }
}

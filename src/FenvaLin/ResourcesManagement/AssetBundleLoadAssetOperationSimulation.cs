/*
 * Completes immediately around an object supplied up front: it needs no updates, is always done
 * and reports full progress.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace FenvaLin.ResourcesManagement
{
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        UnityEngine.Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            // The as cast yields null when the object is not of the requested type.
            return m_SimulatedObject as T;
        }

        // Returns true if more Update calls are required.
        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return true;
        }

        public override float Progress()
        {
            return 1.0f;
        }
    }
}

/*
 * The base for bundle load steps that a Unity coroutine can yield on. MoveNext keeps the coroutine
 * waiting until IsDone is true, and Current is always null, so the coroutine checks again each
 * frame.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

namespace FenvaLin.ResourcesManagement
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        abstract public bool Update();

        abstract public bool IsDone();

        abstract public float Progress();
    }
}

/*
 * Copies each serialized prefab description into PrefabDatabase with its maximum stack size when
 * Awake runs, then empties the list and destroys its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    public class AssetBundlePrefabs : MonoBehaviour
    {
        [SerializeField]
        List<PrefabDescription> prefabList;

        void Awake()
        {
            foreach (PrefabDescription prefabDesc in prefabList)
            {
                PrefabDatabase.Instance.AddPrefab(prefabDesc.Prefab, prefabDesc.MaxStackSize);
            }
            this.prefabList.Clear();
            Destroy(this.gameObject);
        }
    }
}

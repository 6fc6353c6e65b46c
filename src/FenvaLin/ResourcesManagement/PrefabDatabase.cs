/*
 * Pools GameObject instances per prefab, keyed by prefab name. A prefab is registered with a
 * maximum pool size. Spawn reuses a pooled instance or instantiates a new one named after the key.
 * Despawn deactivates instances and parents them under the database until the pool is full,
 * destroying the rest. The name links the two: Despawn finds the pool by the object's name, so
 * renaming a spawned object makes Despawn destroy it.
 */
using System.Collections.Generic;

using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    [System.Serializable]
    public class PrefabDescription
    {
        public GameObject Prefab;
        public int MaxStackSize;
        /// <summary>
        /// Holds inactive instances ready for reuse; Despawn never pushes beyond MaxStackSize.
        /// </summary>
        public Stack<GameObject> Stack;

        public PrefabDescription(GameObject prefab, int stackSize)
        {
            Prefab = prefab;
            MaxStackSize = stackSize;
            Stack = new Stack<GameObject>();
        }
    }

    public class PrefabDatabase : Singleton<PrefabDatabase>
    {
        Dictionary<string, PrefabDescription> prefabDict = new Dictionary<string, PrefabDescription>();

        public void LoadPrefabsFromAssetBundle(AssetBundle assetBundle)
        {

        }

        public void AddPrefab(GameObject prefab, int stackSize)
        {
            // A second prefab with the same name is ignored; the first registration and its stack
            // size stay.
            if (!prefabDict.ContainsKey(prefab.name))
            {
                prefabDict[prefab.name] = new PrefabDescription(prefab, stackSize);
            }
        }

        public void UnloadPrefabsFromAssetBundle(AssetBundle assetBundle)
        {
        }

        public void RemovePrefab(string prefabName)
        {
            if (prefabDict.ContainsKey(prefabName))
            {
                // Only pooled instances are destroyed; spawned ones stay alive, and despawning
                // them later destroys them because the key is gone.
                foreach (GameObject go in prefabDict[prefabName].Stack)
                {
                    Object.Destroy(go);
                }

                prefabDict.Remove(prefabName);
            }
        }

        public T Spawn<T>(string prefabName)
        {
            GameObject prefabInstance = Spawn(prefabName);

            if (prefabInstance)
            {
                T component = prefabInstance.GetComponent<T>();

                if (component != null)
                {
                    return component;
                }

                Debug.LogError(string.Format("[PrefabDatabase] Prefab {0} does not have component of type: {1}. Returning default value.", prefabName, typeof(T)));

                // The instance without the component goes back to the pool or is destroyed rather
                // than being left active.
                Despawn(prefabInstance);
            }

            return default(T);
        }

        public GameObject Spawn(string prefabName)
        {
            if (prefabDict.ContainsKey(prefabName))
            {
                GameObject go;

                if (prefabDict[prefabName].Stack.Count > 0)
                {
                    go = prefabDict[prefabName].Stack.Pop();
                }
                else
                {
                    go = GameObject.Instantiate(prefabDict[prefabName].Prefab);
                    // Naming the clone after the key drops Unity's "(Clone)" suffix, so Despawn
                    // can find its pool.
                    go.name = prefabName;
                }

                // Detaches the object from the database while keeping its world position, since
                // pooled objects sit under the database's transform.
                go.transform.SetParent(null, true);
                go.SetActive(true);

                return go;
            }
            else
            {
                Debug.LogError(string.Format("[PrefabDatabase] Unable to spawn. Prefab {0} does not exists in PrefabDatabase. Returning null", prefabName));
            }

            return null;
        }

        public void Despawn(MonoBehaviour mono)
        {
            Despawn(mono.gameObject);
        }

        public void Despawn(GameObject go)
        {
            // E.g. with MaxStackSize 2, three despawns pool two objects and destroy the third; a
            // MaxStackSize of 0 never pools.
            if (prefabDict.ContainsKey(go.name) && prefabDict[go.name].Stack.Count < prefabDict[go.name].MaxStackSize)
            {
                go.SetActive(false);
                go.transform.SetParent(this.transform, true);
                prefabDict[go.name].Stack.Push(go);
            }
            else
            {
                GameObject.Destroy(go);
            }
        }
    }
}

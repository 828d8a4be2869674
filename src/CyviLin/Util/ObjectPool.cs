using System.Collections.Generic;
using UnityEngine;

namespace CyviLin.Util
{
    /// <summary>
    /// Keeps instances of prefabs for reuse. A prefab is introduced by its Resources path and
    /// spawned by its short name (the last part of the path). Recycled instances are only
    /// deactivated; those destroyed with their scene are forgotten.
    /// </summary>
    public class ObjectPool
    {
        private static ObjectPool instance = null;
        public static ObjectPool Instance
        {
            get
            {
                if (instance == null)
                    instance = new ObjectPool();
                return instance;
            }
        }

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, List<GameObject>> free = new Dictionary<string, List<GameObject>>();

        // Loads the prefab at the Resources path and makes the given number of instances ahead
        public void Introduce(string path, int preload = 1)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("ObjectPool: no prefab at " + path);
                return;
            }
            prefabs[name] = prefab;
            if (!free.ContainsKey(name))
                free[name] = new List<GameObject>();

            free[name].RemoveAll(o => o == null);
            for (int i = free[name].Count; i < preload; i++)
            {
                // Made inactive, so they wake only when spawned
                bool active = prefab.activeSelf;
                prefab.SetActive(false);
                GameObject obj = Object.Instantiate(prefab);
                prefab.SetActive(active);
                obj.name = name;
                free[name].Add(obj);
            }
        }

        // Hands out an active instance of the prefab, under the parent
        public T Spawn<T>(string name, Transform parent = null)
        {
            if (!prefabs.ContainsKey(name))
            {
                Debug.LogError("ObjectPool: " + name + " was not introduced");
                return default(T);
            }

            List<GameObject> list = free[name];
            list.RemoveAll(o => o == null);
            GameObject obj;
            if (list.Count > 0)
            {
                obj = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                obj.transform.SetParent(parent, false);
            }
            else
            {
                bool active = prefabs[name].activeSelf;
                prefabs[name].SetActive(false);
                obj = Object.Instantiate(prefabs[name], parent);
                prefabs[name].SetActive(active);
                obj.name = name;
            }
            obj.SetActive(true);
            return obj.GetComponent<T>();
        }

        // Takes the instance back: it is deactivated until spawned again
        public void Recycle(GameObject obj)
        {
            obj.SetActive(false);
            if (!free.ContainsKey(obj.name))
                free[obj.name] = new List<GameObject>();
            if (!free[obj.name].Contains(obj))
                free[obj.name].Add(obj);
        }
    }
}
